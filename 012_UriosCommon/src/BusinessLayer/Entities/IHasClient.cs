using System;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>A letter addressed to a relation.</summary>
    public interface IHasClient
    {
        Guid ClientId { get; }
        Client Client { get; }
    }
}
