using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Norlania.DataAccess.DataCommands;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// A fixed amount on an invoice (table FixedTurnover): fee, fixed price, retainer, pro deo
    /// amounts, reductions. Amount excludes VAT and office costs; OfficeCostsPercentage is charged on
    /// top. Distribution divides the amount over employees (JSON, employee id to amount), for turnover reports.
    /// </summary>
    public class FixedTurnover : BusinessObject
    {
        public FixedTurnover() { }

        public FixedTurnover(Guid id) : base(id) { }

        protected override string Table => "FixedTurnover";

        protected override bool SoftDelete => true;

        public Guid InvoiceId { get; set; }
        public Guid CaseId { get; set; }
        /// <summary>On a credit invoice: the final invoice this amount credits.</summary>
        public Guid DebetInvoiceId { get; set; }
        public int OrderNumber { get; set; }
        public TurnoverType Type { get; set; }
        public string Description { get; set; } = string.Empty;
        public decimal Amount { get; set; }
        public decimal VatPercentage { get; set; }
        public decimal OfficeCostsPercentage { get; set; }
        public string Distribution { get; set; } = string.Empty;
        public bool IsCredited { get; set; }

        public decimal OfficeCostsAmount => Math.Round(Amount * OfficeCostsPercentage, 2, MidpointRounding.AwayFromZero);

        /// <summary>The share of each employee; empty when the amount is not divided.</summary>
        public IDictionary<Guid, decimal> GetDistribution()
        {
            string text = (Distribution ?? string.Empty).Trim();
            return text.StartsWith("{") ? JsonConvert.DeserializeObject<Dictionary<Guid, decimal>>(text) ?? new Dictionary<Guid, decimal>() : new Dictionary<Guid, decimal>();
        }

        /// <summary>Stores the shares (those that are not zero) as a JSON object of employee id and amount.</summary>
        public void SetDistribution(IDictionary<Guid, decimal> distribution)
        {
            var shares = (distribution ?? new Dictionary<Guid, decimal>()).Where(pair => pair.Value != 0).ToDictionary(pair => pair.Key, pair => pair.Value);
            Distribution = shares.Count == 0 ? string.Empty : JsonConvert.SerializeObject(shares);
        }

        internal FixedTurnover Copy(Guid invoiceId, decimal sign)
        {
            return new FixedTurnover
            {
                InvoiceId = invoiceId, CaseId = CaseId, OrderNumber = OrderNumber, Type = Type, Description = Description,
                Amount = sign * Amount, VatPercentage = VatPercentage, OfficeCostsPercentage = OfficeCostsPercentage,
            };
        }

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            InvoiceId = cmd.GetGuid(Column("InvoiceGUID"));
            CaseId = cmd.GetGuid(Column("CaseGUID"));
            DebetInvoiceId = cmd.GetGuid(Column("DebetInvoiceGUID"));
            OrderNumber = cmd.GetInteger(Column("OrderNumber"));
            Type = (TurnoverType)cmd.GetInteger(Column("Type"));
            Description = cmd.GetString(Column("Description"));
            Amount = cmd.GetDecimal(Column("Amount"));
            VatPercentage = cmd.GetDecimal(Column("VatPercentage"));
            OfficeCostsPercentage = cmd.GetDecimal(Column("OfficeCostsPercentage"));
            Distribution = cmd.GetString(Column("Distribution"));
            IsCredited = cmd.GetBoolean(Column("IsCredited"));
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue(Column("InvoiceGUID"), InvoiceId);
            cmd.AddValue(Column("CaseGUID"), DbValue.Of(CaseId));
            cmd.AddValue(Column("DebetInvoiceGUID"), DbValue.Of(DebetInvoiceId));
            cmd.AddValue(Column("OrderNumber"), OrderNumber);
            cmd.AddValue(Column("Type"), (int)Type);
            cmd.AddValue(Column("Description"), Description);
            cmd.AddValue(Column("Amount"), Amount);
            cmd.AddValue(Column("VatPercentage"), VatPercentage);
            cmd.AddValue(Column("OfficeCostsPercentage"), OfficeCostsPercentage);
            cmd.AddValue(Column("Distribution"), Distribution);
            cmd.AddValue(Column("IsCredited"), IsCredited);
            cmd.AddValue(Column("IsDeleted"), false);
        }
    }
}
