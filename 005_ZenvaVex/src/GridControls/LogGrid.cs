/*
 * Lists log entries in a read-only grid with date/time, kind, component, event, user and version
 * columns, and reloads everything whenever the shared listener raises LogChanged. Requery clears
 * the rows and rebuilds them from a LogList read with a new, unmodified LogFilter, so the grid
 * shows whatever that default filter returns. Date and version cells are strings, so those two
 * columns get their own comparers for sorting.
 */
using Norlania.BusinessLogic;
using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;
using Norlania.Library.Comparers;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;

namespace ZenvaVex.GridControls
{
    class LogGrid : UriosGrid
    {
        #region Constructor

        public LogGrid()
        {
            Name = "LogGrid";
            HeaderBackColor = Global.NeutralColor;
            MaxTextLinesPerRow = 4;

            // Each AddColumn call returns the column's index, which is kept in a readonly field
            // and used both to configure _columns and as the key for row.SetValue.
            _columnDate = AddColumn("Datum/tijd", DpiAwareX(50));
            _columns[_columnDate].Comparer = DateStringComparer.Instance;
            _columns[_columnDate].WidthType = NorlaniaGridColumn.ColumnWidthType.Proportional;

            _columnType = AddColumn("Soort", DpiAwareX(50));
            _columns[_columnType].WidthType = NorlaniaGridColumn.ColumnWidthType.Proportional;

            _columnComponent = AddColumn("Component", DpiAwareX(50));
            _columns[_columnComponent].WidthType = NorlaniaGridColumn.ColumnWidthType.Proportional;

            // The event description is the only stretched column; all the others are proportional.
            _columnDescription = AddColumn("Gebeurtenis", DpiAwareX(150));
            _columns[_columnDescription].WidthType = NorlaniaGridColumn.ColumnWidthType.Stretched;

            _columnUser = AddColumn("Gebruiker", DpiAwareX(50));
            _columns[_columnUser].WidthType = NorlaniaGridColumn.ColumnWidthType.Proportional;

            _columnUriosVersion = AddColumn("Versie", DpiAwareX(50));
            _columns[_columnUriosVersion].Comparer = VersionStringComparer.Instance;
            _columns[_columnUriosVersion].WidthType = NorlaniaGridColumn.ColumnWidthType.Proportional;

            // Any log change reloads the whole grid; the handler is removed when the grid is
            // disposed.
            DataChangedEventListener.Instance.LogChanged += OnLogChanged;
            Disposed += (sender, e) => DataChangedEventListener.Instance.LogChanged -= OnLogChanged;

            Requery();
        }

        private void OnLogChanged(object sender, DataChangedEventArgs e)
        {
            Requery();
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// The hourglass is released in the finally block, so a failing read still releases it.
        /// Rows added before the failure stay in the grid.
        /// </summary>
        public void Requery()
        {
            MainForm.Instance.SetHourglass();
            try
            {
                Clear();
                LogFilter filter = new LogFilter();
                LogList list = new LogList();
                list.ReadList(filter);
                foreach (Log log in list)
                {
                    AddRow(CreateRow(log));
                }
            }
            finally
            {
                MainForm.Instance.ReleaseHourglass();
            }
        }

        #endregion Public Methods

        #region Private Methods

        private NorlaniaGridRow CreateRow(Log log)
        {
            var row = NewRow();
            row.Id = log.Id;
            // The timestamp is shown as the Dutch short date, a space, then the time, both
            // produced by DateTools from the same value.
            row.SetValue(_columnDate, Norlania.Library.DataTypes.DateTools.ToShortDutchDate(log.Timestamp) + " " + Norlania.Library.DataTypes.DateTools.ToTime(log.Timestamp));
            row.SetValue(_columnType, log.GetTypeName);
            row.SetValue(_columnComponent, log.Component);
            row.SetValue(_columnDescription, log.Description);
            row.SetValue(_columnUser, log.User);
            row.SetValue(_columnUriosVersion, log.UriosVersion);
            return row;
        }

        /// <summary>
        /// Both export hooks return null, so they supply neither a head line nor a total row.
        /// </summary>
        protected override string GenerateHeadLine(NorlaniaGrid.ExportEventArgs e)
        {
            return null;
        }

        protected override NorlaniaGridRow GenerateTotalRow(NorlaniaGrid.ExportEventArgs e)
        {
            return null;
        }

        #endregion Private Methods

        #region Private Data Members

        /// <summary>
        /// Each field holds the index AddColumn returned for its column, and is assigned only in
        /// the constructor.
        /// </summary>
        private readonly int _columnType;
        private readonly int _columnComponent;
        private readonly int _columnDescription;
        private readonly int _columnDate;
        private readonly int _columnUser;
        private readonly int _columnUriosVersion;

        #endregion Private Data Members
    }
}
