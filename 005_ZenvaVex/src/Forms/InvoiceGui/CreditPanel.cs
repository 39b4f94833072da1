/*
 * Credit step of the invoice wizard. The user picks a relation and the grid lists that relation's
 * final debit invoices that are not yet credited, newest first. When Volgende is pressed, the
 * credit route, today's date and every checked invoice id are stored in the wizard session before
 * the OK event is raised. Controls are built in `OnCreateControl` because the relation search
 * needs `FindForm`.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Norlania.GUI;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;

namespace ZenvaVex.Forms.InvoiceGui
{
    /// <summary>Step of "Declaratie(s) crediteren": the final debit invoices of a relation to credit, checked in a grid.</summary>
    internal class CreditPanel : InvoicePanel
    {
        private FlatTextBox _textClientSearch;
        private CoupleData _searchClient;
        private ReminderGui.Edit.InvoiceGrid _gridInvoices;

        public override string Caption => "Declaratie(s) crediteren";

        protected override void OnCreateControl()
        {
            // The base runs first; the controls below are then added to it.
            base.OnCreateControl();
            _enterKeyList = new EnterControlList();
            int y = _lineHeight;
            _textClientSearch = GuiMethods.CreateTextBox(_x100, y, _x300);
            var clients = new ClientList();
            clients.ReadList(new ClientFilter());
            _searchClient = new CoupleData(clients) { InputBox = _textClientSearch, InputForm = FindForm() };
            // Both a new selection and leaving the text box reload the grid. A relation typed in
            // and tabbed away from is therefore loaded too.
            _searchClient.SelectionChanged += (sender, e) => ReadInvoices();
            _textClientSearch.Leave += (sender, e) => ReadInvoices();
            Controls.Add(GuiMethods.CreateLabel("Relatie", 0, y));
            Controls.Add(_textClientSearch);
            _enterKeyList.Add(_textClientSearch);
            // Skips one extra line, leaving a gap above the grid.
            y += 2 * _lineHeight;

            // The height leaves `_y50` at the bottom for the Volgende button.
            _gridInvoices = new ReminderGui.Edit.InvoiceGrid { Top = y, Width = ClientSize.Width, Height = ClientSize.Height - y - _y50 };
            _gridInvoices.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(_gridInvoices);
            Button buttonNext = GuiMethods.CreateButton("Volgende", ClientSize.Width - _x200, ClientSize.Height - _y25, _x200, Properties.Resources.arrow_right);
            buttonNext.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonNext.BackColor = NorlaniaColors.OkGreen;
            buttonNext.Click += OnNextClick;
            Controls.Add(buttonNext);
        }

        private void ReadInvoices()
        {
            Guid clientId = _searchClient.GetId();
            // With no relation chosen, the grid keeps whatever rows it already shows.
            if (clientId == Guid.Empty)
                return;
            var invoices = new FinalInvoiceList();
            // Reads only final (non-concept) debit invoices of the relation. Those already
            // credited are dropped in memory on the next line.
            invoices.ReadList(new InvoiceFilter { ClientId = clientId, IsConcept = false, IsDebet = Trivalent.True });
            _gridInvoices.Refresh(invoices.Where(invoice => !invoice.IsCredited).OrderByDescending(invoice => invoice.Date));
        }

        protected override void OnNextClick(object sender, EventArgs e)
        {
            var invoiceIds = _gridInvoices.GetCheckedRowIds();
            // With nothing checked, the step shows a message and stays open.
            if (invoiceIds.Count == 0)
            {
                MessageBox.Show("U heeft geen declaratie aangevinkt.");
                return;
            }
            // A fixed level-2 route is used here, not a kind button's Tag.
            const uint route = (uint)InvoiceWizardSession.Choice2.PrintAllCredit;
            _session.AddToRoute(route);
            // The credit date is always today; the user is not asked for it.
            _session.AddUserInput(route, InvoiceWizardSession.SessionKeys.InvoiceDate, DateTime.Today);
            // `AddUserInput` is called once per checked invoice under the same key. For example,
            // three checked invoices give three `InvoiceId` calls.
            foreach (Guid invoiceId in invoiceIds)
                _session.AddUserInput(route, InvoiceWizardSession.SessionKeys.InvoiceId, invoiceId);
            RaiseOkClickedEvent(sender, e);
        }
    }
}
