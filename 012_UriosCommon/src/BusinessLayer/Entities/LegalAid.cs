/*
 * Maps one row of the LegalAid table to an object and back. ReadFields fills every property from a
 * select command, and WriteFields adds the same columns to an insert or update. The decision is
 * stored as an integer: it is read through LegalAidDecision.GetByDbValue and written through
 * GetBaseValue, so those two must stay each other's inverse. Three RvR amounts use column names
 * without the Legal prefix of their properties. ToString builds the text shown for an aid from
 * Number and the decision.
 */
using System;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// A legal aid (toevoeging) of a client in a case (table LegalAid): its number, application and
    /// decision, and the amounts the Raad voor Rechtsbijstand pays or subtracts.
    /// </summary>
    public class LegalAid : BusinessObject
    {
        public LegalAid() { }

        public LegalAid(Guid id) : base(id) { }

        protected override string Table => "LegalAid";

        protected override bool SoftDelete => true;

        public Guid CaseId { get; set; }
        public Guid ClientId { get; set; }
        public string Number { get; set; } = string.Empty;
        /// <summary>
        /// A new aid starts with both dates set to NorlaniaTypeConverter.DateUnknown, and
        /// WriteFields passes them through DbValue.Of.
        /// </summary>
        public DateTime ApplicationDate { get; set; } = NorlaniaTypeConverter.DateUnknown;
        public DateTime DecisionsDate { get; set; } = NorlaniaTypeConverter.DateUnknown;
        /// <summary>
        /// Starts as Undefined so that ToString and WriteFields have a decision to use before one
        /// is chosen.
        /// </summary>
        public LegalAidDecision Decision { get; set; } = LegalAidDecision.Undefined;
        public string Description { get; set; } = string.Empty;
        public bool CopyIsSentToCourt { get; set; }
        /// <summary>
        /// The money amounts start at zero and are stored and read back without any rounding in
        /// this class.
        /// </summary>
        public decimal ClientsContribution { get; set; }
        public decimal TotalFee { get; set; }
        public decimal BasisBedrag { get; set; }
        public decimal LegalRvRReistijdvergoeding { get; set; }
        public decimal LegalRvRReiskostenvergoeding { get; set; }
        public decimal LegalRvRVasteKostenvergoeding { get; set; }
        public decimal VergoedingKostenRechtsbijstandSubstractedByRvR { get; set; }
        public decimal ProceskostenveroordelingImposedByCourt { get; set; }

        /// <summary>
        /// A blank or whitespace Number gives only the decision's Name. A Number of 123 gives 123,
        /// a space, then the Name in parentheses.
        /// </summary>
        public override string ToString() => string.IsNullOrWhiteSpace(Number) ? Decision.Name : Number + " (" + Decision.Name + ")";

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            CaseId = cmd.GetGuid(Column("CaseGUID"));
            ClientId = cmd.GetGuid(Column("ClientGUID"));
            Number = cmd.GetString(Column("Number"));
            ApplicationDate = cmd.GetDateTime(Column("ApplicationDate"));
            DecisionsDate = cmd.GetDateTime(Column("DecisionsDate"));
            // The integer column is turned back into a LegalAidDecision object; WriteFields stores
            // Decision.GetBaseValue() in the same column.
            Decision = LegalAidDecision.GetByDbValue(cmd.GetInteger(Column("Decision")));
            Description = cmd.GetString(Column("Description"));
            CopyIsSentToCourt = cmd.GetBoolean(Column("CopyIsSentToCourt"));
            ClientsContribution = cmd.GetDecimal(Column("ClientsContribution"));
            TotalFee = cmd.GetDecimal(Column("TotalFee"));
            BasisBedrag = cmd.GetDecimal(Column("BasisBedrag"));
            // The column names drop the Legal prefix of the property names; WriteFields uses the
            // same three pairings.
            LegalRvRReistijdvergoeding = cmd.GetDecimal(Column("RvRReistijdvergoeding"));
            LegalRvRReiskostenvergoeding = cmd.GetDecimal(Column("RvRReiskostenvergoeding"));
            LegalRvRVasteKostenvergoeding = cmd.GetDecimal(Column("RvRVasteKostenvergoeding"));
            VergoedingKostenRechtsbijstandSubstractedByRvR = cmd.GetDecimal(Column("VergoedingKostenRechtsbijstandSubstractedByRvR"));
            ProceskostenveroordelingImposedByCourt = cmd.GetDecimal(Column("ProceskostenveroordelingImposedByCourt"));
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue(Column("CaseGUID"), DbValue.Of(CaseId));
            cmd.AddValue(Column("ClientGUID"), DbValue.Of(ClientId));
            cmd.AddValue(Column("Number"), Number);
            cmd.AddValue(Column("ApplicationDate"), DbValue.Of(ApplicationDate));
            cmd.AddValue(Column("DecisionsDate"), DbValue.Of(DecisionsDate));
            cmd.AddValue(Column("Decision"), Decision.GetBaseValue());
            cmd.AddValue(Column("Description"), Description);
            cmd.AddValue(Column("CopyIsSentToCourt"), CopyIsSentToCourt);
            cmd.AddValue(Column("ClientsContribution"), ClientsContribution);
            cmd.AddValue(Column("TotalFee"), TotalFee);
            cmd.AddValue(Column("BasisBedrag"), BasisBedrag);
            cmd.AddValue(Column("RvRReistijdvergoeding"), LegalRvRReistijdvergoeding);
            cmd.AddValue(Column("RvRReiskostenvergoeding"), LegalRvRReiskostenvergoeding);
            cmd.AddValue(Column("RvRVasteKostenvergoeding"), LegalRvRVasteKostenvergoeding);
            cmd.AddValue(Column("VergoedingKostenRechtsbijstandSubstractedByRvR"), VergoedingKostenRechtsbijstandSubstractedByRvR);
            cmd.AddValue(Column("ProceskostenveroordelingImposedByCourt"), ProceskostenveroordelingImposedByCourt);
        }
    }
}
