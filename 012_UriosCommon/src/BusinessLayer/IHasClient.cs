using System;
using UriosCommon.BusinessLayer.Entities;

namespace UriosCommon.BusinessLayer
{
    /// <summary>A letter addressed to a relation.</summary>
    public interface IHasClient
    {
        Guid ClientId { get; }
        Client Client { get; }
    }
}
