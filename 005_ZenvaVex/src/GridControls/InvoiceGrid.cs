/*
 * Shows invoices in a list view whose lines come from an invoice grid controller configured with
 * the local settings. Columns are bound by aspect name to the line model's properties, and the
 * base class helpers format and align the dates and amounts. Once Requery has received a filter,
 * any invoice or reminder change reads the list again with that filter. The four totals add up
 * either the lines left after the search or the selected lines.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BrightIdeasSoftware;
using Ixmemex.DataControllers.InvoiceControllers;
using Ixmemex.DataModels.InvoiceModels;
using Norlania.Library.DataTypes;
using UriosCommon;
using UriosCommon.BusinessLayer;
using ZenvaVex.Commands;

namespace ZenvaVex.GridControls
{
    /// <summary>The final invoices of the invoices tab, read by the invoice grid controller with the tab's filter.</summary>
    internal class InvoiceGrid : UriosListView
    {
        /// <summary>
        /// The name also keys the saved column layout, so grids built with different names keep
        /// separate layouts.
        /// </summary>
        public InvoiceGrid(string name)
        {
            Name = name;
            ThemeColor = Global.InvoiceDarkColor;
            // This must be set before any Requery, which reads through the controller.
            _controller = new InvoiceGridController { Config = LocalConfig.Instance };

            AddDateColumn(new OLVColumn { AspectName = "InvoiceDate", Text = "Datum" });
            AddColumn(new OLVColumn { AspectName = "InvoiceNumber", Text = "Nummer", Width = DpiAwareX(90) });
            AddColumn(new OLVColumn { AspectName = "ClientName", Text = "Relatie", Width = DpiAwareX(180) });
            AddColumn(new OLVColumn { AspectName = "InvoiceCaseNumbers", Text = "Dossiernr.", Width = DpiAwareX(100) });
            AddColumn(new OLVColumn { AspectName = "InvoiceConcerning", Text = "Inzake", FillsFreeSpace = true, MinimumWidth = DpiAwareX(150) });
            AddAmountColumn(new OLVColumn { AspectName = "InvoiceTotal", Text = "Bedrag" });
            AddAmountColumn(new OLVColumn { AspectName = "AmountToReceive", Text = "Te ontvangen" });
            AddDateColumn(new OLVColumn { AspectName = "ExpiryDate", Text = "Vervaldatum" });
            AddColumn(new OLVColumn { AspectName = "ResponsibleLawyersText", Text = "Advocaat", Width = DpiAwareX(120) });
            AddMemoColumn(new OLVColumn { AspectName = "HasMemo" });
            AddLabelsColumn();

            // When no layout was saved, or the saved one cannot be restored, the list sorts on the
            // first column, the invoice date, newest first.
            if (!RestoreListViewLayout())
                SortColumn(0, SortOrder.Descending);

            DataChangedEventListener.Instance.InvoiceChanged += OnDataChanged;
            DataChangedEventListener.Instance.ReminderChanged += OnDataChanged;
        }

        /// <summary>
        /// Called from Dispose, so the shared listener no longer holds or requeries a disposed
        /// grid.
        /// </summary>
        protected override void UnsubscribeEvents()
        {
            DataChangedEventListener.Instance.InvoiceChanged -= OnDataChanged;
            DataChangedEventListener.Instance.ReminderChanged -= OnDataChanged;
        }

        protected override void OnListViewItemActivate(object sender, EventArgs e)
        {
            // Opens every selected invoice, not only the activated one.
            InvoiceCommands.ShowInvoices(GetSelectedRowIds());
        }

        /// <summary>
        /// Lines of another type are skipped; with no lines the sum is 0.
        /// </summary>
        public decimal TotalAmount => GetVisibleLines<InvoiceGridLineDataModel>().Sum(line => line.InvoiceTotal);
        public decimal TotalToReceive => GetVisibleLines<InvoiceGridLineDataModel>().Sum(line => line.AmountToReceive);
        public decimal TotalSelectedAmount => GetSelectedLines<InvoiceGridLineDataModel>().Sum(line => line.InvoiceTotal);
        public decimal TotalSelectedToReceive => GetSelectedLines<InvoiceGridLineDataModel>().Sum(line => line.AmountToReceive);
    }
}
