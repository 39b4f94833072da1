using UriosCommon.BusinessLayer.Entities.Lists;

namespace UriosCommon.BusinessLayer
{
    /// <summary>What the agenda screens share.</summary>
    public static class DeadlineLogic
    {
        /// <summary>The labels made available for agenda items.</summary>
        public static TagList DeadlineTags => TagList.GetAvailableTagsForObject("Deadline");
    }
}
