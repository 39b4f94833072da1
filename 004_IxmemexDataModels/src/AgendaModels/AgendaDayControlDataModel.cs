/*
 * Carries one agenda item and its labels for a day view, and combines the separate date and
 * start-time fields into one start moment and a case caption.
 */
using Internationalization;
using System;
using System.Collections.Generic;
using UriosCommon.DatabaseLayer.Enumerations;

namespace Ixmemex.DataModels.AgendaModels
{
    public class AgendaDayControlDataModel : ILineDataModel
    {
        public Guid Id { get { return AgendaId; } }

        public Guid AgendaId { get; set; }
        public DateTime Date { get; set; }
        public string EmployeeCode { get; set; }
        public string EmployeeName { get; set; }
        public string Description { get; set; }
        public AgendaType Type { get; set; }
        public bool AgendaIsFinished { get; set; }
        public DateTime StartTime { get; set; }
        public int ExpectedDuration { get; set; }
        public string CaseName { get; set; }
        public string CaseNumber { get; set; }

        /// <summary>
        /// Only the time of day is taken from StartTime, so its date part is ignored and Date alone
        /// supplies the day.
        /// </summary>
        public DateTime StartDateTime { get { return Date + StartTime.TimeOfDay; } }
        public string CaseNameAndNumber
        {
            get
            {
                // A null or empty case number gives the bare name; otherwise the result looks like
                // "Name (123)".
                if (String.IsNullOrEmpty(CaseNumber)) { return CaseName; }
                return String.Format("{0} ({1})", CaseName, CaseNumber);
            }
        }
        /// <summary>
        /// True only when StartTime is not the default DateTime.MinValue. Midnight on any later
        /// date still counts as having a start time.
        /// </summary>
        public bool HasStartTime { get { return (StartTime.Ticks > 0); } }

        /// <summary>
        /// Starts as an empty list, so callers can add labels without creating the list first.
        /// </summary>
        public List<LabelDataModel> Labels { get; set; } = new List<LabelDataModel>();

        public class LabelDataModel
        {
            public Guid Id { get; set; }
            public string Code { get; set; }
            public Int32 Color { get; set; }
        }
    }
}
