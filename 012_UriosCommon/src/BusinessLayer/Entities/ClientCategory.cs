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

        /// <summary>Saves the category; the relation screens read their categories again (ClientLogic).</summary>
        public override void Save()
        {
            ClientLogic.Invalidate();
            base.Save();
        }

        public override void Delete()
        {
            ClientLogic.Invalidate();
            base.Delete();
        }

        public static void Delete(Guid id)
        {
            new ClientCategory(id).Delete();
        }
    }
}
