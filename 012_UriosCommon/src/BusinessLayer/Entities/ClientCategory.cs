using System;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>A category Clients can be put in (ClientsCategaryGUID), chosen by its code (stored as ClientCategariesName, the first-commit grids show it as the category code).</summary>
    public class ClientCategory : BusinessObject, IAbbreviation
    {
        public ClientCategory() { }

        public ClientCategory(Guid id) : base(id) { }

        public string Code { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;

        protected override string Table => "ClientCategaries";
        protected override bool SoftDelete => true;

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            Code = cmd.GetString("ClientCategariesName");
            Name = cmd.GetString("ClientCategariesDescription");
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue("ClientCategariesName", Code);
            cmd.AddValue("ClientCategariesDescription", Name);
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

        /// <summary>A category still given to Clients cannot be deleted.</summary>
        public DataValidation DeleteValidation()
        {
            var validation = new DataValidation();
            int count = NumberedRows.Count("Clients", "ClientsCategaryGUID", Id);
            if (count > 0)
                validation.AddMessage("De categorie '" + Name + "' is nog in gebruik (" + count + "x) en kan niet verwijderd worden.", DataValidationEnumeration.Fatal);
            return validation;
        }

        public static void Delete(Guid id)
        {
            new ClientCategory(id).Delete();
        }

        public override string ToString() => Code + " - " + Name;
    }
}
