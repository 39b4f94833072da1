using System;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>An input abbreviation: typing Code expands to Name (also the abbreviation's ToString).</summary>
    public interface IAbbreviation
    {
        Guid Id { get; }
        string Code { get; set; }
        string Name { get; set; }
    }
}
