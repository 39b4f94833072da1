using System;
using System.Collections.Generic;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using Norlania.DataAccess.DataCommands.WhereClause;
using Norlania.Library.Converters;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Writes a filter's conditions as text, the key under which the grid controllers cache its result; and the conditions the filters share.</summary>
    internal static class WhereText
    {
        private sealed class Holder : IDbWhereClause
        {
            public WhereConditions Where { get; } = new WhereConditions();
        }

        public static string Of(IDataFilter filter)
        {
            var holder = new Holder();
            filter.SetWhereClauses(holder);
            return filter.GetType().Name + ":" + holder.Where;
        }

        /// <summary>The conditions that the date column lies in the period from..to (whole days); an unknown date leaves its side open.</summary>
        public static IEnumerable<Condition> Period(string column, DateTime from, DateTime to)
        {
            if (!NorlaniaTypeConverter.IsDateUnknown(from))
                yield return new Condition { FieldName = column, Value = from.Date, Comparer = DbFieldComparer.GreaterThanOrEqual };
            if (!NorlaniaTypeConverter.IsDateUnknown(to))
                yield return new Condition { FieldName = column, Value = to.Date.AddDays(1), Comparer = DbFieldComparer.LessThan };
        }

        /// <summary>Rows whose date column lies in the period from..to (see Period).</summary>
        public static void AddPeriod(WhereConditions where, string column, DateTime from, DateTime to)
        {
            foreach (Condition condition in Period(column, from, to))
                where.AddWhere(condition.FieldName, condition.Value, condition.Comparer);
        }

        /// <summary>Rows carrying the label tagId through their tags table (e.g. CaseTags: CaseTagsCaseGUID, CaseTagsTagGUID); an empty id leaves it out.</summary>
        public static void AddTag(WhereConditions where, string idColumn, string tagsTable, Guid tagId)
        {
            if (tagId == Guid.Empty) return;
            string entityColumn = tagsTable + tagsTable.Substring(0, tagsTable.Length - "Tags".Length) + "GUID";
            where.AddWhereIn(idColumn, tagsTable, entityColumn,
                new Condition { FieldName = tagsTable + "TagGUID", Value = tagId },
                new Condition { FieldName = tagsTable + "IsDeleted", Value = false });
        }
    }
}
