using System.Linq;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace UriosCommon.BusinessLayer.Entities
{
    public partial class Case
    {
        /// <summary>The case's latest request for an advance from the insolvency judge; null when there is none.</summary>
        public RecofaRetainerRequest GetLastRecofaRetainerRequest()
        {
            var requests = new RecofaRetainerRequestList();
            requests.ReadByCaseId(Id);
            return requests.LastOrDefault();
        }
    }
}
