/*
 * Grid of billable lines for a period. Each row's Tag keeps the `ClientBillingInformation` and the
 * amount as a `Tuple`, and these are read back for totals and for the checked list.
 * `RowCheckChanged` is raised after `CheckAll`, `CheckNone`, every mouse-up and the space key, so
 * listeners can recompute totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Norlania.GUI;
using Norlania.Library.Converters;
using UriosCommon.BusinessLayer.Entities;
using ZenvaVex.GridControls;

namespace ZenvaVex.Forms.InvoiceGui
{
    /// <summary>The clients (with a separately billed case) that have something to bill in the period, checked ones to be billed.</summary>
    internal class PeriodClientGrid : UriosGrid
    {
        /// <summary>
        /// Column indexes returned by `AddColumn`, used to place each row's values.
        /// </summary>
        private readonly int _columnClient, _columnCaseNumber, _columnCaseName, _columnSender, _columnAmount;

        public event EventHandler RowCheckChanged;

        public PeriodClientGrid()
        {
            HeaderBackColor = Global.InvoiceDarkColor;
            GridStyle = NorlaniaGridStyle.CheckBoxs;
            _columnClient = AddColumn("Relatie");
            // Client and case name take variable width; the other columns are fixed at `_x100`.
            _columns[_columnClient].WidthType = NorlaniaGridColumn.ColumnWidthType.Variable;
            _columnCaseNumber = AddColumn("Dossiernr.", _x100);
            _columnCaseName = AddColumn("Dossier");
            _columns[_columnCaseName].WidthType = NorlaniaGridColumn.ColumnWidthType.Variable;
            _columnSender = AddColumn("Afzender", _x100);
            _columnAmount = AddColumn("Bedrag", _x100);
        }

        public void AddClient(ClientBillingInformation clientWithCase, decimal amountToBill, string caseNumber, string caseName, string senderName)
        {
            NorlaniaGridRow row = NewRow();
            // A fresh Guid per row lets one client appear on several rows, for example once per
            // case.
            row.Id = Guid.NewGuid();
            row.Tag = Tuple.Create(clientWithCase, amountToBill);
            // New rows start checked, so every line is billed unless the user unticks it.
            row.Checked = true;
            row.SetValue(_columnClient, clientWithCase.Client.CompanyOrPersonFullName);
            row.SetValue(_columnCaseNumber, caseNumber);
            row.SetValue(_columnCaseName, caseName);
            row.SetValue(_columnSender, senderName);
            row.SetValue(_columnAmount, amountToBill.MoneyToPrintableString());
            AddRow(row);
        }

        /// <summary>
        /// `checkedOnly` false takes all rows. The Tag cast requires every row to have been added
        /// through `AddClient`.
        /// </summary>
        private IEnumerable<Tuple<ClientBillingInformation, decimal>> Lines(bool checkedOnly) =>
            _allRows.Where(row => !checkedOnly || row.Checked).Select(row => (Tuple<ClientBillingInformation, decimal>)row.Tag);

        /// <summary>
        /// Example: checked rows of 100 and 250.50 plus an unchecked 40 give 350.50 with `true` and
        /// 390.50 with `false`.
        /// </summary>
        public decimal GetTotalAmount(bool checkedOnly) => Lines(checkedOnly).Sum(line => line.Item2);

        public List<ClientBillingInformation> GetCheckedClientsWithCase() => Lines(true).Select(line => line.Item1).ToList();

        /// <summary>
        /// `new` hides the base method, so only calls made through a `PeriodClientGrid` reference
        /// raise the event.
        /// </summary>
        public new void CheckAll()
        {
            base.CheckAll();
            RowCheckChanged?.Invoke(this, EventArgs.Empty);
        }

        public new void CheckNone()
        {
            base.CheckNone();
            RowCheckChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Raised after every mouse-up, whether or not a check changed, so listeners must
            // tolerate extra calls.
            RowCheckChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Space)
                RowCheckChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Exports of this grid get no total row.
        /// </summary>
        protected override NorlaniaGridRow GenerateTotalRow(ExportEventArgs e) => null;

        protected override string GenerateHeadLine(ExportEventArgs e) => "Te declareren relaties";
    }
}
