using System;
using System.Collections.Generic;
using Norlania.BusinessLogic;

namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Client categories ordered by code.</summary>
    public class ClientCategoryList : EntityList<ClientCategory>, ICoupleDataList
    {
        public ClientCategoryList() : base("ClientCategaries", true, "ClientCategariesName") { }

        /// <summary>Id and shown text of each category, for a search-as-you-type list.</summary>
        public Dictionary<Guid, string> GetCoupleDataDictionary() => CoupleData(category => category.ToString());
    }
}
