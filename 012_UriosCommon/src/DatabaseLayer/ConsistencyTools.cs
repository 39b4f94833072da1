using System;
using System.Collections.Generic;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer;

namespace UriosCommon.DatabaseLayer
{
    /// <summary>Brings the data kept beside the records they follow from up to date again.</summary>
    public static class ConsistencyTools
    {
        /// <summary>Recalculates the paid amount and state of every final invoice from its payments.</summary>
        public static void UpdateAllRecords()
        {
            var ids = new List<Guid>();
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "Invoices";
                cmd.AddField("InvoicesGUID");
                cmd.Where.AddWhere("InvoicesIsConcept", false);
                cmd.Where.AddWhere("InvoicesIsDeleted", false);
                cmd.Execute();
                while (cmd.Read())
                    ids.Add(cmd.GetGuid("InvoicesGUID"));
            }
            foreach (Guid id in ids)
                InvoiceLogic.UpdatePaymentState(id);
        }
    }
}
