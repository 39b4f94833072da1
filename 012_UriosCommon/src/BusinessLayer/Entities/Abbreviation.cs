/*
 * Gives the abbreviation entities a shared code and name. They are read and written through
 * Column, so each table supplies its own column names, and they are checked before saving.
 */
using System;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>Base of the abbreviation tables: TableCode, TableName, TableIsDeleted.</summary>
    public abstract class Abbreviation : BusinessObject, IAbbreviation
    {
        protected Abbreviation() { }

        protected Abbreviation(Guid id) : base(id) { }

        public string Code { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;

        protected override bool SoftDelete => true;

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            Code = cmd.GetString(Column("Code"));
            Name = cmd.GetString(Column("Name"));
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue(Column("Code"), Code);
            cmd.AddValue(Column("Name"), Name);
        }

        public override DataValidation Validate()
        {
            var validation = base.Validate();
            // Only the ordinary space is refused in a code, so "a b" fails while a tab passes.
            // Every check adds a message rather than throwing, so one call reports all problems at
            // once.
            if (string.IsNullOrWhiteSpace(Code))
                validation.AddMessage("U heeft geen afkorting ingegeven.", DataValidationEnumeration.Error);
            else if (Code.Contains(" "))
                validation.AddMessage("De afkorting mag geen spatie bevatten.", DataValidationEnumeration.Error);
            if (string.IsNullOrWhiteSpace(Name))
                validation.AddMessage("U heeft geen omschrijving ingegeven.", DataValidationEnumeration.Error);
            return validation;
        }

        /// <summary>An abbreviation only fills in text, so deleting it needs no more than a confirmation.</summary>
        public DataValidation DeleteValidation()
        {
            // The continue question is turned off because the message itself already asks for
            // confirmation.
            var validation = new DataValidation { ShowDoYouWantToContinueQuestion = false };
            validation.AddMessage("Weet u zeker dat u de afkorting " + Code + " wilt verwijderen?", DataValidationEnumeration.Question);
            return validation;
        }

        public override string ToString() => Name;
    }
}
