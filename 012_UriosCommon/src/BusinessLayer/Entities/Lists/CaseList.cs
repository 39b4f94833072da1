using System;
using System.Collections.Generic;
using Norlania.BusinessLogic;
using UriosCommon.DatabaseLayer.DataFilters;

namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Cases that are not deleted, by number and name.</summary>
    public class CaseList : EntityList<Case>, ICoupleDataList
    {
        public CaseList() : base(Case.TableName, true, "CasesNumber", "CasesName") { }

        public void ReadList(CaseFilter filter) => base.ReadList(filter);

        /// <summary>Name and number of every case read, for choosing a case by typing.</summary>
        public Dictionary<Guid, string> GetCoupleDataDictionary() => CoupleData(c => c.NameAndNumber);
    }
}
