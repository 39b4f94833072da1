/*
 * Grid that lists disbursements in date, case, description, amount and VAT columns. It loads
 * either open disbursements or invoiced disbursements by id through list filters. Both kinds share
 * IDisbursement and pass through one row builder. The last load that found ids decides whether a
 * double-click opens a disbursement for editing. Export produces no headline and no total row.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using ZenvaVex.GridControls;
using Norlania.Library.Comparers;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using ZenvaVex.Commands;
using Norlania.Library;

namespace ZenvaVex.Forms.InvoiceGui.Edit {
    public class DisbursementGrid : UriosGrid {
        /// <summary>
        /// Column indexes returned by AddColumn; they are fixed in the constructor and used by
        /// CreateGridRow to put each value in its column.
        /// </summary>
        private readonly int _columnDate;
        private readonly int _columnCase;
        private readonly int _columnDescription;
        private readonly int _columnAmount;
        private readonly int _columnVat;
        /// <summary>
        /// Read once at construction, so a later change to the case number setting does not affect
        /// a grid that already exists.
        /// </summary>
        private bool _useCaseNumbers;
        /// <summary>
        /// True after LoadDisbursements loads ids and false after LoadInvoicedDisbursements does; a
        /// null or empty id collection leaves it unchanged.
        /// </summary>
        private bool _useDebitInvoice;

        public DisbursementGrid() {
            HeaderBackColor = Global.DisbursementDarkColor;
            GridStyle = NorlaniaGrid.NorlaniaGridStyle.ApplicationStyle;

            // Any number method other than None shows case numbers; with None the case name is
            // shown instead.
            _useCaseNumbers = Configuration.Instance.CaseNumberMethod != Configuration.NumberMethod.None;

            _columnDate = AddColumn("Datum", _x75);
            _columns[_columnDate].Comparer = DateStringComparer.Instance;

            _columnCase = AddColumn("Dossier");
            // Case numbers get a fixed content width, while the case name column gets a variable
            // width.
            if (_useCaseNumbers) {
                _columns[_columnCase].WidthType = NorlaniaGridColumn.ColumnWidthType.FixedWithContent;
            }
            else {
                _columns[_columnCase].WidthType = NorlaniaGridColumn.ColumnWidthType.VariableWithContent;
            }

            _columnDescription = AddColumn("Omschrijving");
            _columns[_columnDescription].WidthType = NorlaniaGridColumn.ColumnWidthType.VariableWithContent;

            NorlaniaGridColumn gridColumnAmount = new NorlaniaGridColumn("Bedrag", DpiAwareX(75));
            // Amount and VAT are right-aligned, and because their cells hold formatted text they
            // are sorted with NumericStringComparer.
            gridColumnAmount.AlignLeft = false;
            gridColumnAmount.Comparer = NumericStringComparer.Instance;
            _columnAmount = AddColumn(gridColumnAmount);

            NorlaniaGridColumn gridColumnVat = new NorlaniaGridColumn("Btw", DpiAwareX(50));
            gridColumnVat.AlignLeft = false;
            gridColumnVat.Comparer = NumericStringComparer.Instance;
            _columnVat = AddColumn(gridColumnVat);

            MaxTextLinesPerRow = 1;
        }

        public void LoadDisbursements(ICollection<Guid> disbursementIds) {
            // Clear runs before the null and empty checks, so a null or empty collection leaves
            // the grid with no rows.
            Clear();
            if (disbursementIds == null) {
                return;
            }
            if (disbursementIds.Count == 0) {
                return;
            }

            DisbursementFilter filter = new DisbursementFilter();
            filter.Ids = disbursementIds;
            // Canceled disbursements are left out even when their id is passed in.
            filter.IsCanceled = Trivalent.False;

            DisbursementList disbursements = new DisbursementList();
            disbursements.ReadList(filter);

            foreach (Disbursement disbursement in disbursements) {
                AddRow(CreateGridRow(disbursement));
            }

            // Only after this load does a double-click open a row for editing.
            _useDebitInvoice = true;
        }

        public void LoadInvoicedDisbursements(ICollection<Guid> invoicedDisbursementIds) {
            Clear();

            if (invoicedDisbursementIds == null) {
                return;
            }
            if (invoicedDisbursementIds.Count == 0) {
                return;
            }

            InvoicedDisbursementFilter filter = new InvoicedDisbursementFilter();
            filter.Ids = invoicedDisbursementIds;

            InvoicedDisbursementList disbursements = new InvoicedDisbursementList();
            disbursements.ReadList(filter);

            foreach (InvoicedDisbursement disbursement in disbursements) {
                AddRow(CreateGridRow(disbursement));
            }

            _useDebitInvoice = false;
        }

        private NorlaniaGridRow CreateGridRow(IDisbursement disbursement) {
            NorlaniaGridRow gridRow = NewRow();
            // The row Id carries the entity id, which the double-click handler passes to
            // EditDisbursement.
            gridRow.Id = disbursement.Id;

            gridRow.SetValue(_columnDate, NorlaniaToStringConverter.DateToString(disbursement.Date));
            // A row whose CaseId is empty or whose Case is null shows "geen" instead of a number
            // or a name.
            if (disbursement.CaseId == Guid.Empty || disbursement.Case == null) {
                gridRow.SetValue(_columnCase, "geen");
            }
            else {
                if (_useCaseNumbers) {
                    gridRow.SetValue(_columnCase, disbursement.Case.Number);
                }
                else {
                    gridRow.SetValue(_columnCase, disbursement.Case.Name);
                }
            }
            gridRow.SetValue(_columnDescription, disbursement.Description);

            gridRow.SetValue(_columnVat, NorlaniaToStringConverter.PercentageToPrintableString(disbursement.VatPercentage));
            gridRow.SetValue(_columnAmount, NorlaniaToStringConverter.MoneyToPrintableString(disbursement.Amount));
            return gridRow;
        }

        protected override void OnContentMouseDoubleClick(object sender, MouseEventArgs e) {
            NorlaniaGridRow gridRow = SelectRowFromY(e.Y);
            // A click below the last row yields null. Invoiced disbursements are never opened from
            // here.
            if (gridRow != null && _useDebitInvoice) {
                DisbursementCommands.EditDisbursement(gridRow.Id);
            }
        }

        protected override string GenerateHeadLine(NorlaniaGrid.ExportEventArgs e) {
            // Returning null gives the export no headline.
            return null;
        }

        protected override NorlaniaGridRow GenerateTotalRow(NorlaniaGrid.ExportEventArgs e) {
            // Returning null gives the export no total row.
            return null;
        }
    }
}
