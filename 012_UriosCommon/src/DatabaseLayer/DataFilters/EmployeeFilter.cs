/*
 * Narrows Lawyers rows by active state and by a set of ids, each only when it is not null. Without
 * a constructor, a new filter already has both null, the same state Reset gives.
 */
using System;
using System.Collections.Generic;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Selects employees (Lawyers) by active state; by default all of them.</summary>
    public class EmployeeFilter : IDataFilter
    {
        public bool? IsActive { get; set; }

        /// <summary>Only these employees (null: all).</summary>
        public IEnumerable<Guid> EmployeeIds { get; set; }

        public void Reset()
        {
            IsActive = null;
            EmployeeIds = null;
        }

        public string GetWhereString() => WhereText.Of(this);

        public void SetWhereClauses(IDbWhereClause command)
        {
            if (IsActive.HasValue)
                command.Where.AddWhere("LawyersIsActive", IsActive.Value);
            // An empty sequence is not null, so it still adds a LawyersGUID condition.
            if (EmployeeIds != null)
                command.Where.AddWhere("LawyersGUID", EmployeeIds);
        }
    }
}
