using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Norlania.DataAccess.DataCommands;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// A fixed amount on an invoice (table FixedTurnover): fee, fixed price, retainer, pro deo
    /// amounts, reductions. Amount excludes VAT and office costs; OfficeCostsPercentage is charged on
    /// top. Distribution divides the amount over employees ("id=amount;..."), for turnover reports.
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
            var result = new Dictionary<Guid, decimal>();
            foreach (string part in (Distribution ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = part.Split('=');
                if (pair.Length == 2 && Guid.TryParse(pair[0], out Guid employeeId)
                    && decimal.TryParse(pair[1], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal amount))
                    result[employeeId] = amount;
            }
            return result;
        }

        public void SetDistribution(IDictionary<Guid, decimal> distribution)
        {
            Distribution = distribution == null ? string.Empty
                : string.Join(";", distribution.Where(pair => pair.Value != 0).Select(pair => pair.Key + "=" + pair.Value.ToString(CultureInfo.InvariantCulture)));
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
