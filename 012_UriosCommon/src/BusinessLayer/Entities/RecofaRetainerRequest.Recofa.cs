using System;
using System.Collections.Generic;

namespace UriosCommon.BusinessLayer.Entities
{
    public partial class RecofaRetainerRequest
    {
        private Case _case;

        public Case Case => CaseId == Guid.Empty ? null : _case != null && _case.Id == CaseId ? _case : (_case = new Case(CaseId));

        /// <summary>The case's time in the request's period that counts for Recofa (not cancelled, not pro deo).</summary>
        public List<Activity> Activities => CaseId == Guid.Empty ? new List<Activity>() : RecofaTools.ReadActivities(CaseId, BeginDate, EndDate);

        /// <summary>The salary asked per employee and hour rate.</summary>
        public List<RecofaRequest.GroupTotals> ListOfGroupTotals => RecofaRequest.CalculateGroupTotals(Case, Activities);
    }
}
