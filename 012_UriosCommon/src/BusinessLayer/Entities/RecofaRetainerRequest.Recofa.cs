using System;
using System.Collections.Generic;

namespace UriosCommon.BusinessLayer.Entities
{
    public partial class RecofaRetainerRequest
    {
        private Case _case;
        private List<Activity> _activities;
        private (Guid, DateTime, DateTime) _activitiesOf;
        private List<RecofaRequest.GroupTotals> _groupTotals;
        private List<Activity> _groupTotalsOf;

        public Case Case => CaseId == Guid.Empty ? null : _case != null && _case.Id == CaseId ? _case : (_case = new Case(CaseId));

        /// <summary>The case's time in the request's period that counts for Recofa (not cancelled, not pro deo), read once per case and period.</summary>
        public List<Activity> Activities
        {
            get
            {
                var of = (CaseId, BeginDate, EndDate);
                if (_activities == null || _activitiesOf != of)
                {
                    _activities = CaseId == Guid.Empty ? new List<Activity>() : RecofaTools.ReadActivities(CaseId, BeginDate, EndDate);
                    _activitiesOf = of;
                }
                return _activities;
            }
        }

        /// <summary>The salary asked per employee and hour rate (reports look it up per activity).</summary>
        public List<RecofaRequest.GroupTotals> ListOfGroupTotals
        {
            get
            {
                List<Activity> activities = Activities;
                if (_groupTotals == null || !ReferenceEquals(_groupTotalsOf, activities))
                {
                    _groupTotals = RecofaRequest.CalculateGroupTotals(Case, activities);
                    _groupTotalsOf = activities;
                }
                return _groupTotals;
            }
        }
    }
}
