using System;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>One client's share (a fraction of one) in something that is billed.</summary>
    public interface IObjectClient
    {
        Guid ClientId { get; }
        decimal Percentage { get; }
    }
}
