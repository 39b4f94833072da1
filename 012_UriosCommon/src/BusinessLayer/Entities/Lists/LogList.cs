/*
 * Reads log entries without any IsDeleted clause, newest first.
 */
namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Log entries, newest first.</summary>
    public class LogList : EntityList<Log>
    {
        public LogList() : base("Logs", false) { }

        public override void ReadList(Norlania.DataAccess.AbstractClasses.IDataFilter filter)
        {
            // The base gets no order fields, so this descending timestamp sort is the only
            // ordering.
            Read(filter, false, cmd => cmd.AddOrderByField("LogsTimestamp", false));
        }
    }
}
