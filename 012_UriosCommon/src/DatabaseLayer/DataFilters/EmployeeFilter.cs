using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Selects employees (Lawyers) by active state; by default all of them.</summary>
    public class EmployeeFilter : IDataFilter
    {
        public bool? IsActive { get; set; }

        public void Reset()
        {
            IsActive = null;
        }

        public string GetWhereString() => WhereText.Of(this);

        public void SetWhereClauses(IDbWhereClause command)
        {
            if (IsActive.HasValue)
                command.Where.AddWhere("LawyersIsActive", IsActive.Value);
        }
    }
}
