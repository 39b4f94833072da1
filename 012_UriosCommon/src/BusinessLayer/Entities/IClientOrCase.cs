using System;
using System.Collections.Generic;
using Norlania.BusinessLogic;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>A relation or a case: what has a category, extra fields and labels.</summary>
    public interface IClientOrCase : IBusinessObject, ITaggable
    {
        Guid Id { get; }
        Guid CategoryId { get; }
        /// <summary>Every extra field for this kind of data with this one's value; null where none is entered.</summary>
        IDictionary<ExtraField, string> ExtraFieldValues { get; }
    }
}
