using System;
using System.Collections.Generic;
using Norlania.BusinessLogic;

namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>The office's companies that are not deleted, by name.</summary>
    public class CompanyList : EntityList<Company>, ICoupleDataList
    {
        public CompanyList() : base("Companies", true, "CompaniesCompanyName") { }

        public Dictionary<Guid, string> GetCoupleDataDictionary() => CoupleData(company => company.FullName);
    }
}
