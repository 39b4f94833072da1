/*
 * Lists cases for subscription invoicing, one checked row per case, identified by the case Id. A
 * sender column appears unless the company structure is Enkelvoudig. Each added case's billable
 * fixed fee is added to a running total, and both the total and the case map are reset whenever
 * the grid is cleared. Exports get no headline, plus a total row with only the amount cell filled,
 * and only when all rows are exported.
 */
using System;
using System.Collections.Generic;
using Norlania.GUI;
using Norlania.Library.Converters;
using Norlania.BusinessLogic;
using Norlania.Library.Comparers;
using ZenvaVex.GridControls;
using UriosCommon.BusinessLayer;
using System.Windows.Forms;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.BusinessLayer.Entities;
using static UriosCommon.BusinessLayer.Configuration;

namespace ZenvaVex.Forms.InvoiceGui
{
    /// <summary>
    /// This grid will showed the Subscriptions for invoicing.
    /// </summary>
    internal class SubscriptionsGrid : UriosGrid
    {
        private readonly int _columnCaseName;
        private readonly int _columnCaseNumber;
        private readonly int _columnPeriod;
        private readonly int _columnAmount;
        private readonly int _columnLastInvoiceDate;
        /// <summary>
        /// Stays -1 when the structure is Enkelvoudig; AddCase checks for a non-negative index
        /// before writing a sender cell.
        /// </summary>
        private readonly int _columnSender = -1;
        private readonly CompanyStructure _companyStructure = Configuration.Instance.GetCompanyStructure();
        /// <summary>
        /// Keyed by case Id. Dictionary.Add throws on a duplicate key, so each case can be added
        /// only once between clears.
        /// </summary>
        private readonly Dictionary<Guid, Case> _cases = new Dictionary<Guid, Case>();
        /// <summary>
        /// Sum of the billable fixed fees of every row added since the last clear, for example
        /// 100.00 + 250.50 = 350.50 for two cases.
        /// </summary>
        private decimal _total;

        /// <summary>
        /// Initializes a new instance of the SubscriptionsGrid class.
        /// </summary>
        public SubscriptionsGrid() {
            //grid stuf
            Name = nameof(SubscriptionsGrid);
            HeaderBackColor = Global.ClientDarkColor;
            GridStyle = NorlaniaGrid.NorlaniaGridStyle.SortableGrid;
            GridCleared += OnGridCleared;

            // Business labels the column "Onderneming"; every other structure that gets a sender
            // column labels it "Advocaat". The sender column is added before all others.
            if (_companyStructure != CompanyStructure.Enkelvoudig) {
                var columnSenderName = _companyStructure == CompanyStructure.Business ? "Onderneming" : "Advocaat";
                _columnSender = AddColumn(new NorlaniaGridColumn(columnSenderName) {
                    WidthType = NorlaniaGridColumn.ColumnWidthType.AutoFitColumn,
                });
            }

            _columnCaseName = AddColumn(new NorlaniaGridColumn("Dossier") {
                WidthType = NorlaniaGridColumn.ColumnWidthType.StarColumn,
            });

            _columnCaseNumber = AddColumn(new NorlaniaGridColumn("Nummer") {
                WidthType = NorlaniaGridColumn.ColumnWidthType.AutoFitColumn,
                MaxWidth = _x150,
            });

            // Cells hold formatted money strings, so sorting uses a string comparer set on the
            // column rather than the raw decimal.
            _columnAmount = AddColumn(new NorlaniaGridColumn("Bedrag", _x100) {
                AlignLeft = false,
                Comparer = NumericStringComparer.Instance,
            });

            _columnPeriod = AddColumn(new NorlaniaGridColumn("Periode") {
                WidthType = NorlaniaGridColumn.ColumnWidthType.AutoFitColumn,
                MaxWidth = _x150,
            });

            _columnLastInvoiceDate = AddColumn(new NorlaniaGridColumn("Laatste declaratie") {
                WidthType = NorlaniaGridColumn.ColumnWidthType.AutoFitColumn,
                Comparer = DateStringComparer.Instance,
            });
        }

        /// <summary>
        /// Sets the Total row total to zero.
        /// </summary>
        private void OnGridCleared(object sender, EventArgs e) {
            // Both are reset together so the total keeps matching the rows that are present.
            _total = 0;
            _cases.Clear();
        }
        

        /// <summary>
        /// Add a new row to the grid with the information of the case.
        /// </summary>
        /// <param name="c">The Case containin the information.</param>
        /// <param name="lastInvoiceDate">last Invoice date per case</param>
        public void AddCase(Case c, DateTime lastInvoiceDate) {
            NorlaniaGridRow row = NewRow();
            row.Checked = true;
            row.Id = c.Id;
            _cases.Add(c.Id, c);

            if (_columnSender >= 0) {
                var senderName = String.Empty;
                // Meervoudig shows the employee; any other structure reaching here leaves the cell
                // as an empty string.
                if (_companyStructure == CompanyStructure.Business) {
                    senderName = c.Company.ShortName;
                } else if (_companyStructure == CompanyStructure.Meervoudig) {
                    senderName = c.Employee.ShortName;
                }
                row.SetValue(_columnSender, senderName);
            }

            row.SetValue(_columnAmount, NorlaniaToStringConverter.MoneyToPrintableString(c.GetBillableFixedFee()));
            // The total adds GetBillableFixedFee, the same amount the cell shows, so the total row
            // equals the sum of the shown amounts.
            _total += c.GetBillableFixedFee();

            row.SetValue(_columnCaseName, c.Name);
            row.SetValue(_columnCaseNumber, c.Number);
            row.SetValue(_columnPeriod, c.FeePolicy.Type.ShortName);
            row.SetValue(_columnLastInvoiceDate, NorlaniaToStringConverter.DateToString(lastInvoiceDate));

            AddRow(row);
        }

        /// <summary>
        /// Intercepted because we do not want it.
        /// </summary>
        protected override string GenerateHeadLine(Norlania.GUI.NorlaniaGrid.ExportEventArgs e) {
            return null;
        }

        /// <summary>
        /// Generates the Total row
        /// </summary>
        protected override NorlaniaGridRow GenerateTotalRow(Norlania.GUI.NorlaniaGrid.ExportEventArgs e) {
            // _total covers every added row, not just the selection, so no total row is produced
            // for a selection-only export.
            if (e.SelectedRowsOnly)
                return null;
            NorlaniaGridRow row = NewRow();
            // Only the amount column is filled; the other cells of the total row stay empty.
            row[_columnAmount] = NorlaniaToStringConverter.MoneyToPrintableString(_total);
            return row;
        }
    }
}
