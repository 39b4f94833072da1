using System;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// A case phase of the office's own (CasesPhase holds its Number). The standard phases
    /// (CasePhase 0 to 2) are not stored; own phases are numbered from 100.
    /// </summary>
    public class Phase : BusinessObject
    {
        public Phase() { }

        public Phase(Guid id) : base(id) { }

        public string Name { get; set; } = string.Empty;
        public int Number { get; set; }

        /// <summary>The highest phase number given so far, deleted phases included.</summary>
        public int LastNumber => NumberedRows.Max("Phases", "PhasesNumber");

        protected override string Table => "Phases";
        protected override bool SoftDelete => true;

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            Name = cmd.GetString("PhasesName");
            Number = cmd.GetInteger("PhasesNumber");
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue("PhasesName", Name);
            cmd.AddValue("PhasesNumber", Number);
        }

        public override DataValidation Validate()
        {
            var validation = base.Validate();
            if (string.IsNullOrWhiteSpace(Name))
                validation.AddMessage("U heeft geen naam ingegeven.", DataValidationEnumeration.Warning);
            return validation;
        }

        /// <summary>A phase that cases are still in cannot be deleted.</summary>
        public DataValidation DeleteValidation()
        {
            var validation = new DataValidation();
            int cases = NumberedRows.Count("Cases", "CasesPhase", Number);
            if (cases > 0)
                validation.AddMessage("Er staan nog " + cases + " dossiers in de fase '" + Name + "'; deze fase kan niet verwijderd worden.", DataValidationEnumeration.Fatal);
            return validation;
        }

        public static void Delete(Guid id)
        {
            new Phase(id).Delete();
        }

        public override string ToString() => Name;
    }
}
