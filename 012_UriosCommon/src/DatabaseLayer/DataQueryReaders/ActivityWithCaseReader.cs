/*
 * Reads the activities that match a filter, limited to cases not marked deleted, and hands each
 * activity a Case object. Activities of the same case share one Case instance, so one Case is
 * built per distinct case id rather than one per activity.
 */
using System;
using System.Collections.Generic;
using Norlania.DataAccess.DataCommands.WhereClause;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;

namespace UriosCommon.DatabaseLayer.DataQueryReaders
{
    /// <summary>Reads activities of existing cases with their case, each case read once.</summary>
    public static class ActivityWithCaseReader
    {
        public static IEnumerable<Activity> ReadQuery(ActivityFilter filter)
        {
            var activities = new ActivityList();
            // Wrapping the caller's filter adds the case condition without changing the caller's
            // object.
            activities.ReadList(new ExistingCasesFilter(filter));
            var cases = new Dictionary<Guid, Case>();
            foreach (Activity activity in activities)
            {
                // Keyed by case id; for example, three activities on two cases create two Case
                // objects.
                if (!cases.TryGetValue(activity.CaseId, out Case activityCase))
                    cases.Add(activity.CaseId, activityCase = new Case(activity.CaseId));
                activity.UseCase(activityCase);
            }
            return activities;
        }

        /// <summary>
        /// Applies the wrapped filter's conditions first, then adds the sub-select on Cases.
        /// </summary>
        private sealed class ExistingCasesFilter : ActivityFilter
        {
            private readonly ActivityFilter _filter;

            public ExistingCasesFilter(ActivityFilter filter)
            {
                _filter = filter;
            }

            public override void SetWhereClauses(Norlania.DataAccess.DataCommands.IDbWhereClause command)
            {
                // A null caller filter is allowed and selects every activity of a non-deleted
                // case.
                _filter?.SetWhereClauses(command);
                command.Where.AddWhereIn("ActivitiesCaseGUID", "Cases", "CasesGUID", new Condition { FieldName = "CasesIsDeleted", Value = false });
            }
        }
    }
}
