using System;
using System.Collections.Generic;
using System.Linq;
using Ixmemex.DataModels;
using Ixmemex.DataModels.AgendaModels;
using Norlania.Library.DataTypes;
using UriosCommon.DatabaseLayer.DataFilters;

namespace Ixmemex.DataControllers.AgendaControllers
{
    /// <summary>Reads the agenda items that the day calendars show.</summary>
    public static class AgendaControlMethods
    {
        /// <summary>
        /// The employee's agenda items from one date through another, by start time; finished items
        /// only when asked for.
        /// </summary>
        public static List<AgendaDayControlDataModel> GetAgendaItemsForDayCalendar(ReadDataController controller, DateTime fromDate, DateTime toDate, Guid employeeId, bool includeFinished)
        {
            var filter = new DeadlineFilter
            {
                FromDate = fromDate,
                ToDate = toDate,
                EmployeeId = employeeId,
                IsFinished = includeFinished ? Trivalent.Unknown : Trivalent.False
            };
            var model = controller.GetDataModel(filter) as IGridDataModel;
            if (model == null) return new List<AgendaDayControlDataModel>();
            return model.GetAllLines<AgendaDayControlDataModel>().OrderBy(item => item.StartDateTime).ToList();
        }
    }
}
