using System;
using System.Collections.Generic;
using Norlania.BusinessLogic;

namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>The office's companies that are not deleted, by name.</summary>
    public class CompanyList : EntityList<Company>, ICoupleDataList
    {
        public CompanyList() : base("Companies", true, "CompaniesCompanyName") { }

        public Dictionary<Guid, string> GetCoupleDataDictionary()
        {
            var dictionary = new Dictionary<Guid, string>();
            foreach (Company company in this)
                dictionary[company.Id] = company.FullName;
            return dictionary;
        }
    }
}
