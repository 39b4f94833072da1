using System;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>A category Clients can be put in (ClientsCategaryGUID), kept in ClientCategaries.</summary>
    public class ClientCategory : Category
    {
        public ClientCategory() { }

        public ClientCategory(Guid id) : base(id) { }

        protected override string Table => "ClientCategaries";
        protected override string UsedBy => "Clients";

        public static void Delete(Guid id)
        {
            new ClientCategory(id).Delete();
        }
    }
}
