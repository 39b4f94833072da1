/*
 * Shows every employee read with an active-employee filter in a check-column grid that has one
 * name column, and carries the checked state in and out as a string of ids. Requery checks a row
 * when that employee's id, as a string, occurs anywhere in the passed string. GetSelectionLawyers
 * writes the checked row ids back in a form that Requery accepts.
 */
using System;
using System.Text;
using Norlania.BusinessLogic;
using Norlania.GUI;
using Norlania.Library.Comparers;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;

namespace ZenvaVex.GridControls
{

    public class CheckLawyersGrid : UriosGrid
    {
        public CheckLawyersGrid(string lawyerIds)
        {
            Name = "CheckLawyersGrid";
            HeaderBackColor = Global.InvoiceDarkColor;
            GridStyle = NorlaniaGrid.NorlaniaGridStyle.CheckColumn;

            _columnName = AddColumn("Naam", _x150);
            _columns[_columnName].WidthType = NorlaniaGridColumn.ColumnWidthType.Proportional;
            _columns[_columnName].Comparer = DateStringComparer.Instance;

            MaxTextLinesPerRow = 1;

            _filter = new EmployeeFilter
            {
                IsActive = true,
            };

            Requery(lawyerIds);
        }

        public void Requery(string lawyerIds)
        {
            MainForm.Instance.SetHourglass();
            try
            {
                Clear();
                EmployeeList lawyers = new EmployeeList();
                lawyers.ReadList(_filter);

                foreach (Employee lawyer in lawyers)
                {
                    // The match is a plain substring test on lawyerIds, so lawyerIds must not be
                    // null once at least one employee is read. An empty string leaves every row
                    // unchecked.
                    AddRow(CreateRow(lawyer, lawyerIds.Contains(lawyer.Id.ToString())));
                }
            }
            finally
            {
                MainForm.Instance.ReleaseHourglass();
            }
        }

        private NorlaniaGridRow CreateRow(Employee lawyer, bool checkedLawyer)
        {
            var row = NewRow();

            row.Id = lawyer.Id;
            row.Checked = checkedLawyer;
            row.SetValue(_columnName, lawyer.FullName);

            return row;
        }

        #region Public Properties

        /// <summary>
        /// Returns the same filter instance that Requery reads, so criteria changed through it take
        /// effect on the next Requery call.
        /// </summary>
        public EmployeeFilter Filter
        {
            get { return _filter; }
        }

        #endregion Public Properties

        /// <summary>
        /// Each checked id is followed by Global.StringSeparator, the last one included, so two
        /// checked rows give "id1&lt;sep&gt;id2&lt;sep&gt;" and no checked rows give an empty
        /// string.
        /// </summary>
        public string GetSelectionLawyers()
        {
            StringBuilder lst = new StringBuilder();
            foreach (Guid id in GetCheckedRowIds())
            {
                lst.AppendFormat("{0}{1}", id, Global.StringSeparator);
            }
            return lst.ToString();
        }


        protected override string GenerateHeadLine(NorlaniaGrid.ExportEventArgs e)
        {
            return null;
        }

        protected override NorlaniaGridRow GenerateTotalRow(NorlaniaGrid.ExportEventArgs e)
        {
            return null;
        }

        private readonly int _columnName;

        private EmployeeFilter _filter;
    }
}
