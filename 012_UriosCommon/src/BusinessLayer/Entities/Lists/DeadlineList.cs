using UriosCommon.DatabaseLayer.DataFilters;

namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Agenda items that are not deleted, by date and start time.</summary>
    public class DeadlineList : EntityList<Deadline>
    {
        public DeadlineList() : base("Deadlines", true, "DeadlinesDate", "DeadlinesStartTime") { }

        public void ReadList(DeadlineFilter filter) => base.ReadList(filter);
    }
}
