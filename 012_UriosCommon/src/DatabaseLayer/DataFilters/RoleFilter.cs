/*
 * Adds conditions on Roles for code and number. A null or empty code and a negative number each
 * mean "no condition".
 */
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Selects roles by code and/or number; by default all of them.</summary>
    public class RoleFilter : IDataFilter
    {
        public RoleFilter()
        {
            Reset();
        }

        public string Code { get; set; }
        /// <summary>Negative for every number.</summary>
        public int Number { get; set; }

        public void Reset()
        {
            Code = null;
            // -1 rather than 0, because 0 is a number the filter can select on.
            Number = -1;
        }

        public string GetWhereString() => WhereText.Of(this);

        public void SetWhereClauses(IDbWhereClause command)
        {
            if (!string.IsNullOrEmpty(Code)) command.Where.AddWhere("RolesCode", Code);
            // Any value of 0 or more filters; for example, Number 0 selects rows with RolesNumber
            // = 0.
            if (Number >= 0) command.Where.AddWhere("RolesNumber", Number);
        }
    }
}
