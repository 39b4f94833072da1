using System;
using Norlania.DataAccess.DataCommands;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>A case (dossier, table Cases) of the office, owned by one employee.</summary>
    public class Case : BusinessObject
    {
        public Case() { }

        public Case(Guid id) : base(id) { }

        protected override string Table => "Cases";

        protected override bool SoftDelete => true;

        public string Name { get; set; } = string.Empty;
        public string Number { get; set; } = string.Empty;
        public CaseType CaseType { get; set; } = CaseType.Standard;
        public CasePhase CasePhase { get; set; } = CasePhase.Active;
        /// <summary>The case owner (CasesDefaultLawyerGUID).</summary>
        public Guid EmployeeId { get; set; }

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            Name = cmd.GetString(Column("Name"));
            Number = cmd.GetString(Column("Number"));
            CaseType = (CaseType)cmd.GetInteger(Column("Type"));
            CasePhase = (CasePhase)cmd.GetInteger(Column("Phase"));
            EmployeeId = cmd.GetGuid(Column("DefaultLawyerGUID"));
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue(Column("Name"), Name);
            cmd.AddValue(Column("Number"), Number);
            cmd.AddValue(Column("Type"), (int)CaseType);
            cmd.AddValue(Column("Phase"), (int)CasePhase);
            cmd.AddValue(Column("DefaultLawyerGUID"), EmployeeId == Guid.Empty ? (object)null : EmployeeId);
        }
    }
}
