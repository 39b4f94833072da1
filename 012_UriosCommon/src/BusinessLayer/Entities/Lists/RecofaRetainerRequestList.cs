/*
 * Retainer requests are listed for one case by date and offered to pickers by their ToString text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.BusinessLogic;

namespace UriosCommon.BusinessLayer.Entities.Lists
{
    public class RecofaRetainerRequestList : EntityList<RecofaRetainerRequest>, ICoupleDataList
    {
        public RecofaRetainerRequestList() : base("RecofaRetainerRequests", true, "RecofaRetainerRequestsDate") { }

        /// <summary>The requests of a case, oldest first.</summary>
        public void ReadByCaseId(Guid caseId)
        {
            Clear();
            // This reads through EntityRows directly, so the constructor's IsDeleted clause and
            // order field are not applied; both are added by hand below.
            AddRange(EntityRows.Read<RecofaRetainerRequest>("RecofaRetainerRequests", cmd =>
            {
                cmd.Where.AddWhere("RecofaRetainerRequestsCaseGUID", caseId);
                cmd.Where.AddWhere("RecofaRetainerRequestsIsDeleted", false);
                cmd.AddOrderByField("RecofaRetainerRequestsDate");
            }));
        }

        /// <summary>
        /// Keys are entity ids, so each request gives one entry; a later entity with the same id
        /// overwrites the earlier one.
        /// </summary>
        public Dictionary<Guid, string> GetCoupleDataDictionary() => CoupleData(request => request.ToString());
    }
}
