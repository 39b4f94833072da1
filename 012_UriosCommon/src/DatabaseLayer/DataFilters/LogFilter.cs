/*
 * Narrows log entries by component and by a start date. Null or empty Component and an unknown
 * date add nothing, and the constructor runs Reset so a new filter starts that way.
 */
using System;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Selects log entries by component and from a date on; by default all.</summary>
    public class LogFilter : IDataFilter
    {
        public LogFilter()
        {
            Reset();
        }

        public string Component { get; set; }
        public DateTime FromDate { get; set; }

        public void Reset()
        {
            Component = null;
            FromDate = NorlaniaTypeConverter.DateUnknown;
        }

        public string GetWhereString() => WhereText.Of(this);

        public void SetWhereClauses(IDbWhereClause command)
        {
            if (!string.IsNullOrEmpty(Component)) command.Where.AddWhere("LogsComponent", Component);
            // FromDate.Date drops the time, so a FromDate at 14:30 still selects every entry from
            // midnight of that day on.
            if (!NorlaniaTypeConverter.IsDateUnknown(FromDate))
                command.Where.AddWhere("LogsTimestamp", FromDate.Date, DbFieldComparer.GreaterThanOrEqual);
        }
    }
}
