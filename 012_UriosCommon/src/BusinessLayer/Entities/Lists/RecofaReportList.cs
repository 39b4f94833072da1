/*
 * ReadByCaseId replaces the contents with whatever RecofaTools.ReadReports returns for the case,
 * bypassing EntityList's own read and its ordering.
 */
using System;

namespace UriosCommon.BusinessLayer.Entities.Lists
{
    public class RecofaReportList : EntityList<RecofaReport>
    {
        public RecofaReportList() : base("RecofaReports", true, "RecofaReportsNumber") { }

        /// <summary>The reports of a case by number.</summary>
        public void ReadByCaseId(Guid caseId)
        {
            Clear();
            AddRange(RecofaTools.ReadReports(caseId));
        }
    }
}
