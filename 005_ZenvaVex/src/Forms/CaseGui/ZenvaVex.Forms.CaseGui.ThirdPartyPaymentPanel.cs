/*
 * Shows the third-party (escrow) payments of one case: add, edit and delete buttons, a grid
 * filtered on the case, and incoming, outgoing and balance totals below it. ReadProperties
 * supplies the case id. It must run before OnFirstPaint, because the grid query and the totals
 * both use that id. The totals come from two sum queries on EscrowAccount, split by the sign of
 * the amount. They are recalculated whenever DataChangedEventListener raises
 * ThirdPartyPaymentChanged. Editing and deleting are handed to ThirdPartyPaymentCommands with the
 * grid's selected row ids.
 */
using Norlania.GUI;
using System;
using System.Drawing;
using System.Windows.Forms;
using Norlania.Library.Converters;
using Norlania.DataAccess.DataCommands;
using ZenvaVex.GridControls;
using ZenvaVex.Commands;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer;
using UriosCommon.DatabaseLayer.DataFilters;

namespace ZenvaVex.Forms.CaseGui
{
    /// <summary>
    /// Panel ten behoeven van het invoeren van derdengelden
    /// </summary>
    internal class ThirdPartyPaymentPanel : CaseWizardPanel
    {
        #region Members

        /// <summary>
        /// Guid.Empty until ReadProperties sets it.
        /// </summary>
        private Guid _caseId = Guid.Empty;
        private ThirdPartyPaymentGrid _grid;
        private Label _labelTotalIncomming;
        private Label _labelTotalOutgoing;
        private Label _labelTotal;
        #endregion

        #region Eventhandlers
        /// <summary>
        /// Builds all controls once; buttonPosition chains the three buttons left to right.
        /// </summary>
        public override void OnFirstPaint(PaintEventArgs e)
        {
            int buttonPosition = 0;
            Button buttonIncomingThirdPartyPayment = GuiMethods.CreateButton("Betaling(en) invoeren", buttonPosition, 0, Properties.Resources.add);
            buttonIncomingThirdPartyPayment.Width = _x200;
            buttonIncomingThirdPartyPayment.Click += OnAddIncomingThirdPartyPaymentClick;
            // Add and delete are disabled in read-only mode, while edit stays enabled.
            buttonIncomingThirdPartyPayment.Enabled = !MainForm.Instance.ReadOnlyMode;
            Controls.Add(buttonIncomingThirdPartyPayment);
            buttonPosition = buttonIncomingThirdPartyPayment.Right;

            Button buttonEditPayment = GuiMethods.CreateButton("Betaling bewerken", buttonPosition, 0, Properties.Resources.pencil);
            buttonEditPayment.Width = _x200;
            buttonEditPayment.Click += OnEditThirdPartyPaymentClick;
            Controls.Add(buttonEditPayment);
            buttonPosition = buttonEditPayment.Right;

            Button buttonDeletePayment = GuiMethods.CreateButton("Betaling verwijderen", buttonPosition, 0, Properties.Resources.delete);
            buttonDeletePayment.Width = _x200;
            buttonDeletePayment.Click += OnDeleteThirdPartyPaymentClick;
            buttonDeletePayment.Enabled = !MainForm.Instance.ReadOnlyMode;
            Controls.Add(buttonDeletePayment);
            buttonPosition = buttonDeletePayment.Right;

            _grid = new ThirdPartyPaymentGrid
                         {
                             Name = "ThirdPartyPaymentGrid"
                         };
            _grid.Top = buttonIncomingThirdPartyPayment.Bottom;
            // Leaves room for three total rows of _y20 below the grid; the grid stretches with the
            // panel while the labels are anchored to the bottom.
            _grid.Height = Height - _grid.Top - 3 * _y20;
            _grid.Width = Width;
            _grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _grid.Requery(new ThirdPartyPaymentFilter { CaseId = _caseId });
            Controls.Add(_grid);

            int labelTotalVerticalPos = _grid.Bottom;

            // Reused as the x position of the amount column.
            buttonPosition = _x200;

            Label labelTotalIncomming = GuiMethods.CreateLabel("Totaal ingekomen", 0, labelTotalVerticalPos);
            labelTotalIncomming.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            Controls.Add(labelTotalIncomming);

            // Placeholder text that UpdateTotals overwrites at the end of this method.
            _labelTotalIncomming = GuiMethods.CreateLabel("0,00", buttonPosition, labelTotalVerticalPos);
            _labelTotalIncomming.AutoSize = false;
            _labelTotalIncomming.Width = _x130;
            _labelTotalIncomming.TextAlign = ContentAlignment.MiddleRight;
            _labelTotalIncomming.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            Controls.Add(_labelTotalIncomming);

            labelTotalVerticalPos += _y20;

            Label labelTotalOutgoing = GuiMethods.CreateLabel("Af: totaal doorbetaald", 0, labelTotalVerticalPos);
            labelTotalOutgoing.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            Controls.Add(labelTotalOutgoing);

            _labelTotalOutgoing = GuiMethods.CreateLabel("0,00", buttonPosition, labelTotalVerticalPos);
            _labelTotalOutgoing.AutoSize = false;
            _labelTotalOutgoing.Width = _x130;
            _labelTotalOutgoing.TextAlign = ContentAlignment.MiddleRight;
            _labelTotalOutgoing.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            Controls.Add(_labelTotalOutgoing);

            labelTotalVerticalPos += _y20;

            Label labelTotal = GuiMethods.CreateLabel("Saldo", 0, labelTotalVerticalPos);
            labelTotal.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            Controls.Add(labelTotal);

            _labelTotal = GuiMethods.CreateLabel("0,00", buttonPosition, labelTotalVerticalPos);
            _labelTotal.AutoSize = false;
            _labelTotal.Width = _x130;
            _labelTotal.TextAlign = ContentAlignment.MiddleRight;
            _labelTotal.Font = UriosControl._boldFont;
            _labelTotal.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            Controls.Add(_labelTotal);

            labelTotalVerticalPos += _y20;

            // huidige waarde inlezen
            DataChangedEventListener.Instance.ThirdPartyPaymentChanged += OnThirdPartyPaymentChanged;
            // The listener is a shared singleton, so unsubscribing on Dispose stops it from
            // holding this panel and updating labels that were disposed.
            Disposed += (s, args) => DataChangedEventListener.Instance.ThirdPartyPaymentChanged -= OnThirdPartyPaymentChanged;
            // Must come after the labels are created, because it writes to them.
            UpdateTotals();
        }

        private void OnThirdPartyPaymentChanged(object sender, Norlania.DataAccess.AbstractClasses.DataChangedEventArgs e)
        {
            UpdateTotals();
        }

        private void UpdateTotals()
        {
            decimal totalIncomming;
            using (var dataCommand = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                // Incoming is the sum of positive, non-deleted amounts for this case; zero amounts
                // count in neither total.
                dataCommand.TableName = "EscrowAccount";
                dataCommand.AddSum("EscrowAccountAmount");
                dataCommand.Where.AddWhere("EscrowAccountCaseGUID", _caseId);
                dataCommand.Where.AddWhere("EscrowAccountIsDeleted", false);
                dataCommand.Where.AddWhere("EscrowAccountAmount", 0, DbFieldComparer.GreaterThan);
                totalIncomming = dataCommand.ReadScalarAsDecimal();
            }

            decimal totalOutgoing;
            using (var dataCommand = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                dataCommand.TableName = "EscrowAccount";
                dataCommand.AddSum("EscrowAccountAmount");
                dataCommand.Where.AddWhere("EscrowAccountCaseGUID", _caseId);
                dataCommand.Where.AddWhere("EscrowAccountIsDeleted", false);
                dataCommand.Where.AddWhere("EscrowAccountAmount", 0, DbFieldComparer.LessThan);

                // Negated so outgoing shows as a positive amount. Example: entries +500, +200 and
                // −300 give incoming 700, outgoing 300 and balance 400.
                totalOutgoing = -1 * dataCommand.ReadScalarAsDecimal();
            }

            var total = totalIncomming - totalOutgoing;

            _labelTotalIncomming.Text = NorlaniaToStringConverter.MoneyToPrintableString(totalIncomming);
            _labelTotalOutgoing.Text = NorlaniaToStringConverter.MoneyToPrintableString(totalOutgoing);

            _labelTotal.Text = NorlaniaToStringConverter.MoneyToPrintableString(total);
            // A negative balance shows red, a positive one black and zero green.
            if (total < 0)
                _labelTotal.ForeColor = Color.Red;
            else if (total > 0)
                _labelTotal.ForeColor = Color.Black;
            else // if equal
                _labelTotal.ForeColor = Color.Green;
        }

        private void OnRowDoubleClicked(object sender, GridClickedEventArgs e)
        {
            // Double-clicking a row does the same as the edit button.
            OnEditThirdPartyPaymentClick(sender, e);
        }

        private void OnAddIncomingThirdPartyPaymentClick(object sender, EventArgs e)
        {
            // Opened non-modally with the case id, so the new entry belongs to this case.
            var form = new ZenvaVex.Forms.ThirdPartyPaymentGui.EnterThirdPartyPayment(true);
            form.SetCaseId(_caseId);
            form.Show();
        }

        private void OnEditThirdPartyPaymentClick(object sender, EventArgs e)
        {
            _grid.GetSelectedRowId();
            // Edits only the single selected row.
            ThirdPartyPaymentCommands.Edit(_grid.GetSelectedRowId());
        }

        private void OnDeleteThirdPartyPaymentClick(object sender, EventArgs e)
        {
            // Deletes every selected row in one call.
            ThirdPartyPaymentCommands.Delete(_grid.GetSelectedRowIds());
        }


        #endregion

        #region Overriden methods
        /// <summary>
        /// Nothing is written back to the case.
        /// </summary>
        public override void WriteProperties(Case c)
        {
        }

        public override void ReadProperties(UriosCommon.BusinessLayer.Entities.Case c)
        {
            // Only the id is read, and the grid and totals use it on the first paint.
            _caseId = c.Id;
        }
        #endregion

    }
}
