using UriosCommon.DatabaseLayer.DataFilters;

namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Activities that are not deleted, in date and entry order.</summary>
    public class ActivityList : EntityList<Activity>
    {
        public ActivityList() : base("Activities", true, "ActivitiesDate", "ActivitiesDayOrder") { }

        public void ReadList(ActivityFilter filter) => base.ReadList(filter);
    }
}
