using System;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>A category Cases can be put in (CasesCategaryGUID), chosen by its code (stored as CategariesName, the first-commit grids show it as the category code).</summary>
    public class CaseCategory : BusinessObject, IAbbreviation
    {
        public CaseCategory() { }

        public CaseCategory(Guid id) : base(id) { }

        public string Code { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;

        protected override string Table => "Categaries";
        protected override bool SoftDelete => true;

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            Code = cmd.GetString("CategariesName");
            Name = cmd.GetString("CategariesDescription");
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue("CategariesName", Code);
            cmd.AddValue("CategariesDescription", Name);
        }

        public override DataValidation Validate()
        {
            var validation = base.Validate();
            if (string.IsNullOrWhiteSpace(Code))
                validation.AddMessage("U heeft geen afkorting ingegeven.", DataValidationEnumeration.Error);
            if (string.IsNullOrWhiteSpace(Name))
                validation.AddMessage("U heeft geen categorienaam ingegeven.", DataValidationEnumeration.Error);
            return validation;
        }

        /// <summary>A category still given to Cases cannot be deleted.</summary>
        public DataValidation DeleteValidation()
        {
            var validation = new DataValidation();
            int count = NumberedRows.Count("Cases", "CasesCategaryGUID", Id);
            if (count > 0)
                validation.AddMessage("De categorie '" + Name + "' is nog in gebruik (" + count + "x) en kan niet verwijderd worden.", DataValidationEnumeration.Fatal);
            return validation;
        }

        public static void Delete(Guid id)
        {
            new CaseCategory(id).Delete();
        }

        public override string ToString() => Code + " - " + Name;
    }
}
