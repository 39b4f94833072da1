using System.Collections.Generic;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;

namespace UriosCommon.BusinessLayer.Entities
{
    public partial class Client
    {
        /// <summary>Every retainer (voorschot) paid by or billed to this relation.</summary>
        public ICollection<Retainer> GetAllRetainers()
        {
            var retainers = new RetainerList();
            retainers.ReadList(new RetainerFilter { ClientId = Id });
            return retainers;
        }
    }
}
