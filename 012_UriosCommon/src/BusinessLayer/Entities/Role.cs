using System;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// The role a relation has in a case (CaseForClientRole holds its Number). Numbers below 100
    /// are the standard roles, 0 being the client; roles entered by the office start at 100.
    /// </summary>
    public class Role : BusinessObject, IComparable<Role>, IComparable
    {
        public const int FirstOwnNumber = 100;

        public Role() { }

        public Role(Guid id) : base(id) { }

        public string Name { get; set; } = string.Empty;
        public string Code { get; set; } = string.Empty;
        public int Number { get; set; }

        protected override string Table => "Roles";
        protected override bool SoftDelete => true;

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            Name = cmd.GetString("RolesName");
            Code = cmd.GetString("RolesCode");
            Number = cmd.GetInteger("RolesNumber");
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue("RolesName", Name);
            cmd.AddValue("RolesCode", Code);
            cmd.AddValue("RolesNumber", Number);
        }

        /// <summary>The highest role number given so far, deleted roles included.</summary>
        public static int LastNumber => NumberedRows.Max("Roles", "RolesNumber");

        /// <summary>The role with this number, or null when there is none.</summary>
        public static Role GetByNumber(int number)
        {
            var roles = new RoleList();
            roles.ReadList(new DatabaseLayer.DataFilters.RoleFilter { Number = number });
            return roles.Count == 0 ? null : roles[0];
        }

        public static void Delete(Guid id)
        {
            new Role(id).Delete();
        }

        public override DataValidation Validate()
        {
            var validation = base.Validate();
            if (string.IsNullOrWhiteSpace(Name))
                validation.AddMessage("U heeft geen naam ingegeven.", DataValidationEnumeration.Error);
            return validation;
        }

        /// <summary>A standard role, or one that a relation still has in a case, cannot be deleted.</summary>
        public DataValidation DeleteValidation()
        {
            var validation = new DataValidation();
            if (Number < FirstOwnNumber)
                validation.AddMessage("De rol '" + Name + "' is een standaardrol en kan niet verwijderd worden.", DataValidationEnumeration.Fatal);
            else if (NumberedRows.Count("CaseForClient", "CaseForClientRole", Number) > 0)
                validation.AddMessage("De rol '" + Name + "' is nog in gebruik in een dossier en kan niet verwijderd worden.", DataValidationEnumeration.Fatal);
            return validation;
        }

        public int CompareTo(Role other) => other == null ? 1 : Number.CompareTo(other.Number);

        public int CompareTo(object obj) => CompareTo(obj as Role);

        public override string ToString() => Name;
    }
}
