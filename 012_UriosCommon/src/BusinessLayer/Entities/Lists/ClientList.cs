using System;
using System.Collections.Generic;
using Norlania.BusinessLogic;
using UriosCommon.DatabaseLayer.DataFilters;

namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Relations that are not deleted, by company name and surname.</summary>
    public class ClientList : EntityList<Client>, ICoupleDataList
    {
        public ClientList() : base(Client.TableName, true, "ClientsCompanyName", "ClientsLastname") { }

        public void ReadList(ClientFilter filter) => base.ReadList(filter);

        /// <summary>Name and address of every relation read, for choosing a relation by typing.</summary>
        public Dictionary<Guid, string> GetCoupleDataDictionary() => CoupleData(client => client.CompanyNamePersonNameAndAddress);
    }
}
