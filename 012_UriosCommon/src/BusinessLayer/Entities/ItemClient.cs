using System;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// One client's share (Percentage, a fraction of one) in an activity or disbursement, and
    /// whether that share is billed; tables ActivityForClient and DisbursementForClient.
    /// </summary>
    public abstract class ItemClient : BusinessObject, IObjectClient
    {
        public Guid ItemId { get; set; }
        public Guid ClientId { get; set; }
        public decimal Percentage { get; set; }
        public bool IsBilled { get; set; }

        /// <summary>"Activity" or "Disbursement": the item column is Table + ItemName + "GUID".</summary>
        protected abstract string ItemName { get; }

        protected override bool SoftDelete => true;

        internal string TableName => Table;
        internal string ItemColumn => Column(ItemName + "GUID");

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            ItemId = cmd.GetGuid(ItemColumn);
            ClientId = cmd.GetGuid(Column("ClientGUID"));
            Percentage = cmd.GetDecimal(Column("Percentage"));
            IsBilled = cmd.GetBoolean(Column("IsBilled"));
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue(ItemColumn, ItemId);
            cmd.AddValue(Column("ClientGUID"), ClientId);
            cmd.AddValue(Column("Percentage"), Percentage);
            cmd.AddValue(Column("IsBilled"), IsBilled);
        }
    }
}
