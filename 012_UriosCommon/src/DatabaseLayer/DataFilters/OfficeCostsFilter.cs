/*
 * Narrows office-cost rows by their fee policy column, either to the rows without a policy or to
 * one policy. A new filter adds no condition.
 */
using System;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Selects office-cost percentages: the office's defaults only, or those of one fee policy; by default all.</summary>
    public class OfficeCostsFilter : IDataFilter
    {
        public bool DefaultOnly { get; set; }
        public Guid FeePolicyId { get; set; }

        public void Reset()
        {
            DefaultOnly = false;
            FeePolicyId = Guid.Empty;
        }

        public string GetWhereString() => WhereText.Of(this);

        public void SetWhereClauses(IDbWhereClause command)
        {
            // DefaultOnly takes precedence: when it is set, FeePolicyId is ignored and only rows
            // with an empty fee policy id are selected.
            if (DefaultOnly) command.Where.AddWhere(GuidValue.IsEmpty("OfficeCostsFeePolicyGUID"));
            else if (FeePolicyId != Guid.Empty) command.Where.AddWhere("OfficeCostsFeePolicyGUID", FeePolicyId);
        }
    }
}
