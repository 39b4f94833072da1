/*
 * Lists invoices in a check-box grid with date, number, subject, total and outstanding amount.
 * Each row's id is the invoice id, so the ids of the checked rows are directly the invoices the
 * reminder is to cover. Exports of the grid get the heading "Declaraties" and no total row.
 */
using System.Collections.Generic;
using Norlania.GUI;
using Norlania.Library.Converters;
using UriosCommon.BusinessLayer.Entities;
using ZenvaVex.GridControls;

namespace ZenvaVex.Forms.ReminderGui.Edit
{
    /// <summary>The unpaid invoices of a reminder's client; the checked ones are on the reminder.</summary>
    internal class InvoiceGrid : UriosGrid
    {
        /// <summary>
        /// These are the indices returned by AddColumn, and Refresh writes each row's values by
        /// them.
        /// </summary>
        private readonly int _columnDate, _columnNumber, _columnConcerning, _columnTotal, _columnToPay;

        public InvoiceGrid()
        {
            HeaderBackColor = Global.InvoiceDarkColor;
            GridStyle = NorlaniaGridStyle.CheckBoxs;
            _columnDate = AddColumn("Datum", _x75);
            _columnNumber = AddColumn("Nummer", _x100);
            _columnConcerning = AddColumn("Inzake");
            // This is the one column without a fixed width.
            _columns[_columnConcerning].WidthType = NorlaniaGridColumn.ColumnWidthType.Variable;
            _columnTotal = AddColumn("Bedrag", _x100);
            _columnToPay = AddColumn("Openstaand", _x100);
        }

        /// <summary>
        /// Replaces all rows. The id of each row is the invoice id, so callers can turn checked
        /// rows back into invoices.
        /// </summary>
        public void Refresh(IEnumerable<FinalInvoice> invoices)
        {
            Clear();
            foreach (FinalInvoice invoice in invoices)
            {
                NorlaniaGridRow row = NewRow();
                row.Id = invoice.Id;
                row.SetValue(_columnDate, NorlaniaToStringConverter.DateToString(invoice.Date));
                row.SetValue(_columnNumber, invoice.Number);
                row.SetValue(_columnConcerning, invoice.Concerning);
                row.SetValue(_columnTotal, invoice.TotalAmount.MoneyToPrintableString());
                row.SetValue(_columnToPay, invoice.AmountToPay.MoneyToPrintableString());
                AddRow(row);
            }
        }

        /// <summary>
        /// Returning null leaves exports without a total row.
        /// </summary>
        protected override NorlaniaGridRow GenerateTotalRow(ExportEventArgs e) => null;

        protected override string GenerateHeadLine(ExportEventArgs e) => "Declaraties";
    }
}
