using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer;

namespace ZenvaVex.Commands
{
    /// <summary>Commands the list tabs share for several selected rows at once.</summary>
    internal static class CommonCommands
    {
        /// <summary>
        /// Sets one field (e.g. "Date" of "Activities", column ActivitiesDate) of the given rows in
        /// one update, and tells the open screens once.
        /// </summary>
        public static void MultiRecordUpdate(string table, string field, object value, ICollection<Guid> ids)
        {
            if (ids == null || ids.Count == 0) return;
            using (IDbUpdateCommand update = DataCommandFactory.Instance.GetUpdateDataCommand())
            {
                update.TableName = table;
                update.AddValue(table + field, value);
                update.AddValue(table + "LastModifiedTime", DateTime.Now);
                update.Where.AddWhere(table + "GUID", ids.ToList());
                update.Execute();
            }
            DataChangedEventListener.Instance.Raise(table, DataChangedEventArgs.DataAction.Update, ids.Count == 1 ? ids.First() : Guid.Empty);
        }
    }
}
