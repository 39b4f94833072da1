using System;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// Base of the category tables (TableName holds the code the first-commit grids show as the category
    /// code, TableDescription the name); the rows of UsedBy point at a category by UsedByCategaryGUID.
    /// </summary>
    public abstract class Category : BusinessObject, IAbbreviation
    {
        protected Category() { }

        protected Category(Guid id) : base(id) { }

        public string Code { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;

        /// <summary>The table whose rows are put in these categories, e.g. "Cases".</summary>
        protected abstract string UsedBy { get; }

        protected override bool SoftDelete => true;

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            Code = cmd.GetString(Column("Name"));
            Name = cmd.GetString(Column("Description"));
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue(Column("Name"), Code);
            cmd.AddValue(Column("Description"), Name);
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

        /// <summary>A category still given to a row of UsedBy cannot be deleted.</summary>
        public DataValidation DeleteValidation()
        {
            var validation = new DataValidation();
            int count = NumberedRows.Count(UsedBy, UsedBy + "CategaryGUID", Id);
            if (count > 0)
                validation.AddMessage("De categorie '" + Name + "' is nog in gebruik (" + count + "x) en kan niet verwijderd worden.", DataValidationEnumeration.Fatal);
            return validation;
        }

        public override string ToString() => Code + " - " + Name;
    }
}
