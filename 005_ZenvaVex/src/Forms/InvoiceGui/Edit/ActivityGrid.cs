/*
 * Shows a read-only grid of activities on an invoice, with one row per activity giving date, case,
 * employee, description, factor and duration. A caller fills it from one of two sources: open
 * activities, read through ActivityWithCaseReader including canceled ones, or already invoiced
 * activities, read through InvoicedActivityList. Both kinds go through the same row builder via
 * the IActivity interface. The source last loaded is remembered in _useDebitInvoice, and only
 * activities from the first source can be opened for editing by double click.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Norlania.GUI;
using Norlania.Library.Comparers;
using ZenvaVex.GridControls;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using ZenvaVex.Commands;
using UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.DatabaseLayer.DataQueryReaders;

namespace ZenvaVex.Forms.InvoiceGui.Edit
{
    /// <summary>
    /// Grid whose column indices are fixed in the constructor and then used by CreateGridRow to
    /// place each value.
    /// </summary>
    class ActivityGrid : UriosGrid
    {
        public ActivityGrid()
        {
            HeaderBackColor = Global.ActivityDarkColor;
            this.GridStyle = NorlaniaGrid.NorlaniaGridStyle.OutlookWithTotals;
            // Read once here, so a change to the case number setting only shows in grids built
            // afterwards; it picks both the case column width and whether rows show case numbers
            // or case names.
            _useCaseNumbers = (UriosCommon.BusinessLayer.Configuration.Instance.CaseNumberMethod != UriosCommon.BusinessLayer.Configuration.NumberMethod.None);

            NorlaniaGridColumn columnDate = new NorlaniaGridColumn("Datum");
            columnDate.Comparer = DateStringComparer.Instance;
            columnDate.WidthType = NorlaniaGridColumn.ColumnWidthType.DataWidthWithMargin;
            // AddColumn returns the column's index, which is kept in a readonly field for later
            // SetValue calls.
            _columnDate = base.AddColumn(columnDate);

            _columnCase = base.AddColumn("Dossier");
            // Case numbers are short, so the column fits its data; case names can be long, so the
            // column takes the remaining width.
            if (_useCaseNumbers)
            {
                _columns[_columnCase].WidthType = NorlaniaGridColumn.ColumnWidthType.DataWidthWithMargin;
            }
            else
            {
                _columns[_columnCase].WidthType = NorlaniaGridColumn.ColumnWidthType.Fill;
            }

            _columnEmployee = base.AddColumn("Advocaat");
            _columns[_columnEmployee].WidthType = NorlaniaGridColumn.ColumnWidthType.DataWidthWithMargin;

            _columnDescription = base.AddColumn("Omschrijving");
            _columns[_columnDescription].WidthType = NorlaniaGridColumn.ColumnWidthType.Fill;

            // Factor and duration are right-aligned and sorted numerically instead of as text.
            NorlaniaGridColumn columnFactor = new NorlaniaGridColumn("Factor", DpiAwareX(50));
            columnFactor.Comparer = NumericStringComparer.Instance;
            columnFactor.AlignLeft = false;
            _columnFactor = base.AddColumn(columnFactor);

            NorlaniaGridColumn columnDuration = new NorlaniaGridColumn("Duur", DpiAwareX(50));
            columnDuration.Comparer = NumericStringComparer.Instance;
            columnDuration.AlignLeft = false;
            _columnDuration = base.AddColumn(columnDuration);

            base.MaxTextLinesPerRow = 1;
        }

        /// <summary>
        /// Clears existing rows first, so a null or empty id set leaves an empty grid; such an
        /// early return also leaves _useDebitInvoice at its previous value.
        /// </summary>
        public void LoadActivities(ICollection<Guid> activityIds)
        {
            this.Clear();

            if (activityIds == null)
                return;

            if (activityIds.Count == 0)
                return;

            ActivityFilter activityFilter = new ActivityFilter();
            activityFilter.Ids = activityIds;
            // Trivalent.Any includes activities whatever their canceled state, so every requested
            // id can appear.
            activityFilter.IsCanceled = Norlania.Library.DataTypes.Trivalent.Any;

            foreach (Activity a in ActivityWithCaseReader.ReadQuery(activityFilter))
                base.AddRow(this.CreateGridRow(a));

            _useDebitInvoice = true;
        }

        /// <summary>
        /// Same clearing and early-return rules as LoadActivities, but rows come from invoiced
        /// activity records, and double-click editing is turned off afterwards.
        /// </summary>
        public void LoadInvoicedActivities(ICollection<Guid> invoicedActivityIds)
        {
            this.Clear();

            if (invoicedActivityIds == null)
                return;

            if (invoicedActivityIds.Count == 0)
                return;

            InvoicedActivityFilter invoicedActivityFilter = new InvoicedActivityFilter();
            invoicedActivityFilter.Ids = invoicedActivityIds;

            InvoicedActivityList invoicedActivityList = new InvoicedActivityList();
            invoicedActivityList.ReadList(invoicedActivityFilter);
            foreach (InvoicedActivity ia in invoicedActivityList)
                base.AddRow(this.CreateGridRow(ia));

            _useDebitInvoice = false;
        }

        /// <summary>
        /// Builds one row from either activity kind; the row Id is the activity id, which the
        /// double-click handler passes on for editing.
        /// </summary>
        NorlaniaGridRow CreateGridRow(IActivity activity)
        {
            NorlaniaGridRow gridRow = base.NewRow();

            gridRow.Id = activity.Id;
            gridRow.SetValue(_columnDate, NorlaniaToStringConverter.DateToString(activity.Date));

            // A missing case id or an unloaded case object both show "geen".
            if (activity.CaseId == Guid.Empty || activity.Case == null)
                gridRow.SetValue(_columnCase, "geen");
            else if (_useCaseNumbers)
                gridRow.SetValue(_columnCase, activity.Case.Number);
            else
                gridRow.SetValue(_columnCase, activity.Case.Name);

            gridRow.SetValue(_columnDescription, activity.Description);

            // The short name is preferred; an empty short name falls back to the full name.
            if (activity.EmployeeId == Guid.Empty || activity.Employee == null)
                gridRow.SetValue(_columnEmployee, "geen");
            else if (activity.Employee.ShortName.Length > 0)
                gridRow.SetValue(_columnEmployee, activity.Employee.ShortName);
            else
                gridRow.SetValue(_columnEmployee, activity.Employee.FullName);

            // For insolvency, internal and procuratie cases the factor cell shows the case type
            // label instead of the number; all other cases, and activities without a case, show
            // the formatted factor.
            if (activity.Case != null)
            {
                if (activity.Case.CaseType == CaseType.Insolvency)
                    gridRow.SetValue(_columnFactor, "insol.");
                else if (activity.Case.CaseType == CaseType.Intern)
                    gridRow.SetValue(_columnFactor, "intern");
                else if (activity.Case.CaseType == CaseType.Procuratie)
                    gridRow.SetValue(_columnFactor, "procur.");
                else
                    gridRow.SetValue(_columnFactor, NorlaniaToStringConverter.FormatFactor(activity.Factor));
            }
            else
            {
                gridRow.SetValue(_columnFactor, NorlaniaToStringConverter.FormatFactor(activity.Factor));
            }

            gridRow.SetValue(_columnDuration, UriosCommon.GlobalMethods.FormatDuration(activity.Duration));

            return gridRow;
        }

        // open activities for editing on double click
        protected override void OnContentMouseDoubleClick(object sender, MouseEventArgs e)
        {
            NorlaniaGridRow gridRow = this.SelectRowFromY(e.Y);

            if (gridRow != null)
            {
                // we can only open the debit activities
                if (_useDebitInvoice)
                    ActivityCommands.EditActivity(gridRow.Id);
            }
        }

        protected override string GenerateHeadLine(NorlaniaGrid.ExportEventArgs e)
        {
            return null;
        }

        /// <summary>
        /// Both export hooks return null, so this grid supplies no headline or total row of its own
        /// for export.
        /// </summary>
        protected override NorlaniaGridRow GenerateTotalRow(NorlaniaGrid.ExportEventArgs e)
        {
            return null;
        }

        private readonly int _columnDate;
        private readonly int _columnCase;
        private readonly int _columnEmployee;
        private readonly int _columnDescription;
        private readonly int _columnFactor;
        private readonly int _columnDuration;
        /// <summary>
        /// Set once in the constructor from the case number configuration.
        /// </summary>
        private bool _useCaseNumbers;
        /// <summary>
        /// True after LoadActivities and false after LoadInvoicedActivities; it decides whether a
        /// double click opens the activity editor.
        /// </summary>
        private bool _useDebitInvoice;
    }
}
