/*
 * Adds a turnover-type condition on top of the invoice-item conditions of InvoiceItemFilter for
 * the FixedTurnover table. The base runs first in both Reset and SetWhereClauses.
 */
using System.Collections.Generic;
using System.Linq;
using Norlania.DataAccess.DataCommands;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Selects fixed amounts on invoices; TurnoverType null for every type.</summary>
    public class FixedTurnoverFilter : InvoiceItemFilter
    {
        public FixedTurnoverFilter() : base("FixedTurnover") { }

        public IEnumerable<TurnoverType> TurnoverType { get; set; }

        public override void Reset()
        {
            base.Reset();
            TurnoverType = null;
        }

        public override void SetWhereClauses(IDbWhereClause command)
        {
            base.SetWhereClauses(command);
            // Each enum value becomes its int, and the list is passed as the other filters pass a
            // set of values.
            if (TurnoverType != null) command.Where.AddWhere("FixedTurnoverType", TurnoverType.Select(type => (int)type).ToList());
        }
    }
}
