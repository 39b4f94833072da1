using System.Collections.Generic;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>An entity that labels (tags) can be set on.</summary>
    public interface ITaggable
    {
        void AddTag(Tag tag);
        void RemoveTag(Tag tag);
        IEnumerable<Tag> GetAllTags();
    }
}
