using System;
using System.Collections.Generic;
using Norlania.BusinessLogic;

namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Case categories ordered by code.</summary>
    public class CaseCategoryList : EntityList<CaseCategory>, ICoupleDataList
    {
        public CaseCategoryList() : base("Categaries", true, "CategariesName") { }

        /// <summary>Id and shown text of each category, for a search-as-you-type list.</summary>
        public Dictionary<Guid, string> GetCoupleDataDictionary() => CoupleData(category => category.ToString());
    }
}
