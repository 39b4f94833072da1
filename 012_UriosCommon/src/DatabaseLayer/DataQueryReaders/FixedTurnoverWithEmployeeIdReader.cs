/*
 * Reads fixed turnovers by filter. For those with an empty distribution, it looks up the default
 * lawyer of each case and the employee of each invoice in at most two batched selects. It then
 * gives each of them a one-entry distribution holding the full amount. Turnovers that already have
 * a distribution are returned untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;

namespace UriosCommon.DatabaseLayer.DataQueryReaders
{
    /// <summary>
    /// Fixed amounts on invoices with the employees they belong to: an amount without its own
    /// distribution goes wholly to the owner of its case, else to the invoice's employee, else to
    /// the office (Guid.Empty).
    /// </summary>
    public static class FixedTurnoverWithEmployeeIdReader
    {
        public static List<FixedTurnover> ReadQuery(FixedTurnoverFilter filter)
        {
            var turnovers = new FixedTurnoverList();
            turnovers.ReadList(filter);
            // Only turnovers with no distribution entries are assigned here.
            var undistributed = turnovers.Where(turnover => turnover.GetDistribution().Count == 0).ToList();
            // When every turnover is already distributed, no lookups run.
            if (undistributed.Count == 0)
                return turnovers;

            var caseOwners = ReadIds("Cases", "CasesDefaultLawyerGUID", undistributed.Select(turnover => turnover.CaseId));
            var invoiceEmployees = ReadIds("Invoices", "InvoicesEmployeeGUID", undistributed.Select(turnover => turnover.InvoiceId));
            foreach (var turnover in undistributed)
            {
                Guid employeeId;
                // The case owner wins when found and non-empty; otherwise the invoice employee is
                // used. If that lookup fails too, TryGetValue leaves Guid.Empty. For example, a
                // case owner of Guid.Empty plus invoice employee E gives E the amount.
                if (!caseOwners.TryGetValue(turnover.CaseId, out employeeId) || employeeId == Guid.Empty)
                    invoiceEmployees.TryGetValue(turnover.InvoiceId, out employeeId);
                // A single entry keyed by the chosen id carries the whole amount.
                turnover.SetDistribution(new Dictionary<Guid, decimal> { { employeeId, turnover.Amount } });
            }
            return turnovers;
        }

        /// <summary>The employee column of the rows with these ids.</summary>
        private static Dictionary<Guid, Guid> ReadIds(string table, string employeeColumn, IEnumerable<Guid> ids)
        {
            var result = new Dictionary<Guid, Guid>();
            // Empty ids are dropped and duplicates merged; for example, five turnovers on two
            // cases query two ids.
            var wanted = ids.Where(id => id != Guid.Empty).Distinct().ToList();
            // With nothing to look up, no select is run.
            if (wanted.Count == 0)
                return result;
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = table;
                // The id column is the table name plus "GUID", e.g. Cases gives CasesGUID.
                cmd.AddField(table + "GUID");
                cmd.AddField(employeeColumn);
                cmd.Where.AddWhere(table + "GUID", wanted);
                cmd.Execute();
                while (cmd.Read())
                    result[cmd.GetGuid(table + "GUID")] = cmd.GetGuid(employeeColumn);
            }
            return result;
        }
    }
}
