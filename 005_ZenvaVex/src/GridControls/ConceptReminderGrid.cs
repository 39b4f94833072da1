/*
 * Lists draft reminders with date, client and reminder type, and keeps the list current from
 * reminder change events. Requery builds a fresh ReminderFilter on every call, restricted to the
 * current employee for Ownlines users, and reads all rows again. OnReminderChanged reloads,
 * removes or refreshes one row; a reminder that no longer qualifies is removed whatever the
 * action. The change subscription is detached when the control is disposed, and exports get
 * neither a headline nor a totals row.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;
using Norlania.Library.Converters;
using UriosCommon.BusinessLayer;
using UriosCommon.DatabaseLayer;
using Enumerations = UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.GridControls
{
    public class ConceptReminderGrid : UriosGrid
    {
        private readonly int _columnDate;
        private readonly int _columnClient;
        private readonly int _columnType;

        /// <summary>
        /// Column widths, memo style and the one-line row limit are set before the first Requery
        /// fills the rows.
        /// </summary>
        public ConceptReminderGrid()
        {
            Name = "ConceptReminderGrid";

            HeaderBackColor = Global.ReminderDarkColor;
            GridStyle = NorlaniaGrid.NorlaniaGridStyle.Memo;

            _columnDate = AddColumn("Datum", _x75);
            _columns[_columnDate].WidthType = NorlaniaGridColumn.ColumnWidthType.Fixed;

            _columnClient = AddColumn("Relatie", _x200);
            _columns[_columnClient].WidthType = NorlaniaGridColumn.ColumnWidthType.Variable;

            _columnType = AddColumn("Soort", _x75);
            _columns[_columnType].WidthType = NorlaniaGridColumn.ColumnWidthType.Fixed;

            MaxTextLinesPerRow = 1;

            DataChangedEventListener.Instance.ReminderChanged += OnReminderChanged;
            Disposed += (s, e) => DataChangedEventListener.Instance.ReminderChanged -= OnReminderChanged;

            Requery();
        }

        public void Requery()
        {
            MainForm.Instance.SetHourglass();

            try
            {
                Clear();

                var reminderList = new ReminderList();
                // The filter is rebuilt on each call, so a change in the user's permissions shows
                // up at the next reload.
                var filter = new ReminderFilter { IsConcept = true };
                if (MainForm.Instance.CurrentUserPermissions == Enumerations.LawyerPermission.Ownlines)
                {
                    filter.EmployeeId = MainForm.Instance.Employee.Id;
                }

                reminderList.ReadList(filter);

                foreach (var reminder in reminderList)
                {
                    AddRow(CreateRow(reminder));
                }
            }
            finally
            {
                MainForm.Instance.ReleaseHourglass();
            }
        }

        private NorlaniaGridRow CreateRow(Reminder reminder)
        {
            var result = NewRow();

            result.Id = reminder.Id;
            result.SetValue(_columnDate, NorlaniaToStringConverter.DateToString(reminder.Date));
            // A reminder without a client still gets a row, with a fixed placeholder text in the
            // client column.
            if (reminder.Client == null)
            {
                result.SetValue(_columnClient, "geen relatie");
            }
            else
            {
                result.SetValue(_columnClient, reminder.Client.LastNameFirstName);
            }
            // The type column shows the short name of the reminder type.
            result.SetValue(_columnType, reminder.Type.ShortName);

            return result;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            //
            // ConceptReminderGrid
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ResumeLayout(false);
        }

        private void OnReminderChanged(object sender, DataChangedEventArgs e)
        {
            if (e.Action == DataChangedEventArgs.DataAction.Refresh)
            {
                Requery();
                return;
            }

            // Delete is handled before any load, so a reminder that is already gone is never read.
            if (e.Action == DataChangedEventArgs.DataAction.Delete)
            {
                DeleteRow(e.Id);
                return;
            }

            // Unlike the invoice grid, a reminder that cannot be found is not caught here.
            var reminder = new Reminder(e.Id);
            // Only draft reminders are added or updated, under Ownlines only those on an invoice of
            // the user, as Requery lists them; other reminders are removed from the grid.
            if (!reminder.IsConcept || (MainForm.Instance.CurrentUserPermissions == Enumerations.LawyerPermission.Ownlines
                                        && reminder.GetInvoices().All(invoice => invoice.EmployeeId != MainForm.Instance.Employee.Id)))
            {
                // This also runs for a New action, so a reminder that does not qualify is never
                // added.
                DeleteRow(e.Id);
                return;
            }

            // New adds a row for the reminder, and Edit replaces the row that has the same id.
            switch (e.Action)
            {
                case DataChangedEventArgs.DataAction.New:
                    AddRow(CreateRow(reminder));
                    break;
                case DataChangedEventArgs.DataAction.Edit:
                    UpdateRow(CreateRow(reminder));
                    break;
                case DataChangedEventArgs.DataAction.Delete:
                    DeleteRow(e.Id);
                    break;
            }
        }

        protected override string GenerateHeadLine(NorlaniaGrid.ExportEventArgs e)
        {
            return null;
        }

        protected override NorlaniaGridRow GenerateTotalRow(NorlaniaGrid.ExportEventArgs e)
        {
            return null;
        }
    }
}
