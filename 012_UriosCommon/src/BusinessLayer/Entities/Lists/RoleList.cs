/*
 * Roles read through EntityList, skipping deleted rows, ordered by number.
 */
namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Roles ordered by number.</summary>
    public class RoleList : EntityList<Role>
    {
        public RoleList() : base("Roles", true, "RolesNumber") { }
    }
}
