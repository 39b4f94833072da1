/*
 * Lists the hour rates of one fee policy, showing employee, start date and fee. Requery loads the
 * rates and remembers the policy it was given. A HourRateChanged event invalidates that remembered
 * policy's rates and reloads it, and is ignored until a first Requery. The subscription made in
 * the constructor is removed in Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;
using Norlania.Library.Comparers;
using Norlania.Library.Converters;

using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.GridControls
{
    internal class HourRateGrid : UriosGrid
    {
        private readonly int _columnName;
        private readonly int _columnStartDate;
        private readonly int _columnFee;

        /// <summary>
        /// The policy from the last Requery; null until then, which makes change events no-ops.
        /// </summary>
        private FeePolicy _policy;

        public HourRateGrid()
        {
            Name = "HourRateGrid";
            HeaderBackColor = Global.NeutralColor;
            _columnName = AddColumn("Medewerker");
            _columns[_columnName].WidthType = NorlaniaGridColumn.ColumnWidthType.Fill;
            NorlaniaGridColumn colDate = new NorlaniaGridColumn("Start");
            colDate.WidthType = NorlaniaGridColumn.ColumnWidthType.Fitted;
            // Cells hold formatted strings, so date and fee columns need string comparers that
            // sort by date and numeric value rather than alphabetically.
            colDate.Comparer = DateStringComparer.Instance;
            _columnStartDate = AddColumn(colDate);
            NorlaniaGridColumn colFee = new NorlaniaGridColumn("Tarief");
            colFee.WidthType = NorlaniaGridColumn.ColumnWidthType.Fitted;
            colFee.AlignLeft = false;
            colFee.Comparer = NumericStringComparer.Instance;
            _columnFee = AddColumn(colFee);
            // Subscribed for the grid's lifetime; removed again when the grid is disposed.
            DataChangedEventListener.Instance.HourRateChanged += OnHourRateChanged;
            Sort(0, true);
        }

        private void OnHourRateChanged(object sender, DataChangedEventArgs e)
        {
            if (_policy == null)
            {
                return;
            }
            // The same policy instance is reused, so its rates are invalidated before
            // GetAllHourRates is read again.
            _policy.InvalidateHourRates();
            Requery(_policy);
        }

        public void Requery(Guid feePolicyId)
        {
            // Builds a fresh FeePolicy from the id, so nothing cached on an earlier instance
            // carries over.
            Requery(new FeePolicy(feePolicyId));
        }

        public void Requery(FeePolicy policy)
        {

            try
            {
                // The policy is remembered before loading, so it stays set even if reading the
                // rates throws.
                _policy = policy;
                MainForm.Instance.SetHourglass();
                Clear();
                foreach (HourRate hourRate in _policy.GetAllHourRates())
                {
                    AddRow(CreateRow(hourRate));
                }
            }
            finally
            {
                MainForm.Instance.ReleaseHourglass();
            }
        }

        private NorlaniaGridRow CreateRow(HourRate hourRate)
        {
            NorlaniaGridRow row = NewRow();
            row.Id = hourRate.Id;
            // A rate with an empty employee id gets a placeholder label instead of an employee
            // lookup.
            if (hourRate.EmployeeId.Equals(Guid.Empty))
            {
                row.SetValue(_columnName, "(alle)");
            }
            else
            {
                // One Employee is constructed per row to fetch the display name.
                row.SetValue(_columnName, new Employee(hourRate.EmployeeId).FullName);
            }
            row.SetValue(_columnStartDate, NorlaniaToStringConverter.DateToString(hourRate.StartDate));
            // Amounts are shown as printable money strings; sorting relies on the numeric comparer
            // set in the constructor.
            row.SetValue(_columnFee, NorlaniaToStringConverter.MoneyToPrintableString(hourRate.HourFee));
            return row;
        }

        protected override string GenerateHeadLine(NorlaniaGrid.ExportEventArgs e)
        {
            return null;
        }

        protected override NorlaniaGridRow GenerateTotalRow(NorlaniaGrid.ExportEventArgs e)
        {
            return null;
        }

        /// <summary>
        /// Unsubscribing here lets the singleton listener drop its reference to this grid.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DataChangedEventListener.Instance.HourRateChanged -= OnHourRateChanged;
            }
            base.Dispose(disposing);
        }
    }
}
