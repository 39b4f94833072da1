/*
 * Wizard page holding a single multi-line text box that fills the panel. Its text is copied to and
 * from the invoice's Memo.
 */
using System.Windows.Forms;

using Norlania.GUI;

using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.InvoiceGui
{
    internal class MemoPanel : InvoiceWizardPanel
    {
        private FlatTextBox _textMemo = new FlatTextBox();

        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            _textMemo.MultiLine = true;
            _textMemo.ScrollBars = ScrollBars.Vertical;
            // Fill docking makes the box take the panel's whole client area, and it resizes with
            // the panel.
            _textMemo.Dock = DockStyle.Fill;

            this.Controls.Add(_textMemo);
        }

        public override void WriteProperties(FinalInvoice invoice)
        {
            invoice.Memo = _textMemo.Text;
        }

        public override void ReadProperties(FinalInvoice invoice)
        {
            _textMemo.Text = invoice.Memo;
        }
    }
}
