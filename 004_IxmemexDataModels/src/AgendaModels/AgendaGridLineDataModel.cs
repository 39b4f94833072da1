/*
 * Holds one agenda row for a grid with labels and a memo, keyed by AgendaId. It exposes a combined
 * start moment plus translated texts for the agenda type and the finished state.
 */
using Norlania.Library.DataTypes;
using Internationalization;
using System;
using UriosCommon.DatabaseLayer.Enumerations;

namespace Ixmemex.DataModels.AgendaModels
{
    public class AgendaGridLineDataModel : HasLabels, IHasMemo, ILineDataModel
    {
        public Guid Id { get { return AgendaId; } }

        public Guid AgendaId { get; set; }
        public DateTime AgendaDate { get; set; }
        public string EmployeeCode { get; set; }
        public string EmployeeName { get; set; }
        public string AgendaDescription { get; set; }
        public AgendaType AgendaType { get; set; }
        public bool AgendaIsFinish { get; set; }
        public DateTime AgendaStartTime { get; set; }
        public int AgendaExpectedDuration { get; set; }
        public string CaseName { get; set; }
        public string CaseProcedureNumber { get; set; }
        public string CaseNumber { get; set; }
        public bool HasMemo { get; set; }
        public string Memo { get; set; }

        /// <summary>
        /// As in the day model, only the time of day of AgendaStartTime is added to AgendaDate.
        /// </summary>
        public DateTime StartDateTime { get { return AgendaDate + AgendaStartTime.TimeOfDay; } }
        public string GetAgendaType
        {
            get
            {
                // The type text comes from the DeadlineTypeToString extension on the AgendaType
                // enumeration.
                return (AgendaType.DeadlineTypeToString());
            }
        }
        public string GetAgendaFinish
        {
            get
            {
                // The finished flag maps to one of exactly two translated labels: finished or to
                // do.
                if (AgendaIsFinish) return I.T("afgerond");
                return I.T("te doen");
            }
        }
    }
}
