/*
 * Disbursements are read through EntityList. The typed ReadList overload only limits the accepted
 * filter to DisbursementFilter before the shared read.
 */
using UriosCommon.DatabaseLayer.DataFilters;

namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Disbursements that are not deleted, by date.</summary>
    public class DisbursementList : EntityList<Disbursement>
    {
        public DisbursementList() : base("Disbursements", true, "DisbursementsDate") { }

        public void ReadList(DisbursementFilter filter) => base.ReadList(filter);
    }
}
