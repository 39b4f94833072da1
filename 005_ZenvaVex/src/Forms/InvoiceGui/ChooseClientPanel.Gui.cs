/*
 * Builds a wizard panel where the user ticks client/case rows in a grid, sees the ticked amount,
 * and confirms the selection. OnCreateControl lays out the grid, the tick-all and untick-all
 * links, two money totals and the OK button. The grid's RowCheckChanged event and both links all
 * end in UpdateTotalAmountOfCheckedRows, which keeps the ticked-total label current. Rows come in
 * through AddClient. OnNextClick stores the ticked rows in the session and then raises the OK
 * event.
 */
using System;
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using ZenvaVex.Properties;

namespace ZenvaVex.Forms.InvoiceGui
{
    internal class ChooseClientPanel : InvoicePanel
    {
        /// <summary>
        /// Kept as a field, unlike the other labels, because the check handlers rewrite its text
        /// after creation; it stays null until OnCreateControl assigns it.
        /// </summary>
        private Label _labelTotalAmountOfCheckedRowsValue;

        private readonly PeriodClientGrid _gridClients = new PeriodClientGrid
        {
            Name = "PeriodClientGrid"
        };

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            _enterKeyList = new EnterControlList();
            DpiAwareY(15);

            // Labels:
            var labelChooseClientsAndCasesFromTheGrid = GuiMethods.CreateLabel("Selecteer de relaties/dossiers:", 0, 0);
            Controls.Add(labelChooseClientsAndCasesFromTheGrid);

            _gridClients.Top = _lineHeight;
            _gridClients.Width = Width;
            // Leaves 50 DPI-scaled pixels under the grid for the totals table and the OK button,
            // both of which are placed at _gridClients.Bottom.
            _gridClients.Height = Height - _lineHeight - DpiAwareY( 50);
            _gridClients.Anchor = AnchorStyles.Top | AnchorStyles.Bottom| AnchorStyles.Left|AnchorStyles.Right;
            // This subscription makes ticking or unticking a single row refresh the ticked total.
            _gridClients.RowCheckChanged += GridClientsOnRowCheckChanged;
            Controls.Add(_gridClients);
            _enterKeyList.Add(_gridClients);

            /***** A line of the panel, contains Total amount that will be billed *****/
            var panelTotalToBill = new TableLayoutPanel
            {
                RowCount = 3,
                ColumnCount = 3,
                AutoSize = true,
                Top = _gridClients.Bottom,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left
            };
            var linkLabelSelectAll = new LinkLabel
            {
                AutoSize = true,
                Text = @"alles aanvinken",
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left
            };
            linkLabelSelectAll.Click += OnCheckAllClick;
            panelTotalToBill.Controls.Add(linkLabelSelectAll, 0, 0);

            var linkLabelSelectNone = new LinkLabel
            {
                AutoSize = true,
                Text = @"alles uitvinken",
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left
            };
            linkLabelSelectNone.Click += OnCheckNoneClick;
            panelTotalToBill.Controls.Add(linkLabelSelectNone, 0, 1);

            var labelTotalAmountToBill = new Label
            {
                AutoSize = true,
                Margin = new Padding(0),
                Text = @"Totaal te declareren:",
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left
            };
            panelTotalToBill.Controls.Add(labelTotalAmountToBill, 1, 0);

            var labelTotalAmountToBillValue = new Label
            {
                AutoSize = true,
                Margin = new Padding(0),
                Text = GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(_gridClients.GetTotalAmount(false)),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right
            };
            panelTotalToBill.Controls.Add(labelTotalAmountToBillValue, 2, 0);

            var labelTotalAmountOfCheckedRows = new Label
            {
                AutoSize = true,
                Margin = new Padding(0),
                Text = @"Totaal aangevinkt:",
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left
            };
            panelTotalToBill.Controls.Add(labelTotalAmountOfCheckedRows, 1, 1);

            _labelTotalAmountOfCheckedRowsValue = new Label
            {
                AutoSize = true,
                Margin = new Padding(0),
                Text = GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(_gridClients.GetTotalAmount( true)),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right
            };
            panelTotalToBill.Controls.Add(_labelTotalAmountOfCheckedRowsValue, 2, 1);
            
            Controls.Add(panelTotalToBill);

            /***** The OK button *****/
            var buttonNext = GuiMethods.CreateButton("OK",
                Width - _x200, _gridClients.Bottom + _y5,
                _x200, Resources.arrow_right);
            buttonNext.BackColor = NorlaniaColors.OkGreen;
            buttonNext.Click += OnNextClick;
            buttonNext.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            Controls.Add(buttonNext);
            _enterKeyList.Add(buttonNext);
        }

        private void GridClientsOnRowCheckChanged(object sender, EventArgs e)
        {
            UpdateTotalAmountOfCheckedRows();
        }

        /// <summary>
        /// Re-reads the ticked-rows sum from the grid and formats it with the currency symbol, so
        /// the label always reflects the grid's current check state.
        /// </summary>
        private void UpdateTotalAmountOfCheckedRows()
        {
            _labelTotalAmountOfCheckedRowsValue.Text = GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(_gridClients.GetTotalAmount(true));
        }

        private void OnCheckAllClick(object sender, EventArgs e)
        {
            // CheckAll is followed by an explicit refresh so the label is correct even if bulk
            // checking does not raise RowCheckChanged for each row.
            _gridClients.CheckAll();
            UpdateTotalAmountOfCheckedRows();
        }

        private void OnCheckNoneClick(object sender, EventArgs e)
        {
            _gridClients.CheckNone();
            UpdateTotalAmountOfCheckedRows();
        }

        /// <summary>
        /// Forwards straight to the grid, so rows added here appear in the grid and count towards
        /// both totals.
        /// </summary>
        public void AddClient(ClientBillingInformation clientWithCase, decimal amountToBill, string caseNumber, string caseName, string senderName)
        {
            _gridClients.AddClient(clientWithCase, amountToBill, caseNumber, caseName, senderName);
        }

        protected override void OnNextClick(object sender, EventArgs e)
        {
            var clientWithCase = _gridClients.GetCheckedClientsWithCase();

            // With nothing ticked, the panel shows a warning and returns, leaving the session
            // untouched and not raising the OK event.
            if (clientWithCase.Count == 0)
            {
                MessageBox.Show(@"U heeft geen relatie(s) aangevinkt.", @"Selecteer een of meer relaties", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The route entry is added before the inputs, and both calls use the same key.
            _session.AddToRoute(11534336u);
            foreach (var client in clientWithCase)
            {
                // One input is added per ticked row under the same ClientWithCase key. For
                // example, three ticked rows give three stored values.
                _session.AddUserInput(11534336u, InvoiceWizardSession.SessionKeys.ClientWithCase, client);
            }
            // Raised only after the session holds every ticked client, so a handler of this event
            // can read the complete selection.
            RaiseOkClickedEvent(sender, e);
        }
    }
}
