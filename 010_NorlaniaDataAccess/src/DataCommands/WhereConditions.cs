using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Norlania.DataAccess.DataCommands.WhereClause;
using Norlania.Library.DataTypes;

namespace Norlania.DataAccess.DataCommands
{
    /// <summary>
    /// The conditions of a WHERE or HAVING clause, joined with AND. Values become parameters when the
    /// command runs; ToString gives the conditions as text with the values as escaped literals.
    /// </summary>
    public class WhereConditions
    {
        private readonly List<Func<SqlValues, string>> _conditions = new List<Func<SqlValues, string>>();
        private readonly DataCommandFactoryBase _factory;

        public WhereConditions() { }

        internal WhereConditions(DataCommandFactoryBase factory)
        {
            _factory = factory;
        }

        public int Count => _conditions.Count;

        /// <summary>A raw condition such as "ActivitiesCaseGUID=CasesGUID".</summary>
        public void AddWhere(string condition)
        {
            _conditions.Add(v => "(" + condition + ")");
        }

        /// <summary>
        /// field = value; a list of values gives IN (...), null gives IS NULL.
        /// </summary>
        public void AddWhere(string field, object value)
        {
            AddWhere(field, value, DbFieldComparer.Equal);
        }

        public void AddWhere(string field, object value, DbFieldComparer comparer)
        {
            _conditions.Add(v => Compare(field, value, comparer, v));
        }

        /// <summary>The given raw conditions joined with OR.</summary>
        public void AddWhereOr(params string[] conditions)
        {
            _conditions.Add(v => "(" + string.Join(" OR ", conditions.Select(c => "(" + c + ")")) + ")");
        }

        public void AddWhereBetween(string field, object from, object to)
        {
            _conditions.Add(v => field + " BETWEEN " + v.Add(from) + " AND " + v.Add(to));
        }

        /// <summary>The field falls on one of the days of the period, its last day included.</summary>
        public void AddWhereWithinPeriod(string field, Period period)
        {
            _conditions.Add(v => "(" + field + ">=" + v.Add(period.StartDate) + " AND " + field + "<" + v.Add(period.EndDate.AddDays(1)) + ")");
        }

        public void AddWhereStartsWith(string field, string prefix)
        {
            string pattern = (prefix ?? string.Empty).Replace("!", "!!").Replace("%", "!%").Replace("_", "!_").Replace("[", "![") + "%";
            _conditions.Add(v => field + " LIKE " + v.Add(pattern) + " ESCAPE '!'");
        }

        public void AddWhereIsNotNullOrEmpty(string field)
        {
            _conditions.Add(v => "(" + field + " IS NOT NULL AND " + field + "<>'')");
        }

        public void AddWhereIsNotNullOrStringEmpty(string field)
        {
            AddWhereIsNotNullOrEmpty(field);
        }

        /// <summary>field IN (...) with a ready list of SQL values or a sub-select as text.</summary>
        public void AddWhereIn(string field, string valuesOrSelect)
        {
            _conditions.Add(v => string.IsNullOrWhiteSpace(valuesOrSelect) ? "1=0" : field + " IN (" + valuesOrSelect + ")");
        }

        /// <summary>field IN (the given select); its values become parameters of this command.</summary>
        public void AddWhereIn(string field, IDbSelectCommand select)
        {
            var subSelect = (SelectDataCommand)select;
            _conditions.Add(v => field + " IN (" + subSelect.BuildSql(v) + ")");
        }

        /// <summary>field IN (SELECT selectField FROM table WHERE whereField = whereValue).</summary>
        public void AddWhereIn(string field, string table, string selectField, string whereField, object whereValue)
        {
            AddWhereIn(field, table, selectField, new Condition { FieldName = whereField, Value = whereValue });
        }

        /// <summary>field IN (SELECT selectField FROM table WHERE all conditions hold).</summary>
        public void AddWhereIn(string field, string table, string selectField, params Condition[] conditions)
        {
            _conditions.Add(v =>
            {
                string where = string.Join(" AND ", conditions.Select(c => Compare(c.FieldName, c.Value, c.Comparer, v)));
                return field + " IN (SELECT " + selectField + " FROM " + table + (where.Length > 0 ? " WHERE " + where : "") + ")";
            });
        }

        internal string Render(SqlValues values)
        {
            return string.Join(" AND ", _conditions.Select(c => c(values)));
        }

        public override string ToString()
        {
            return Render(new SqlValues(_factory ?? DataCommandFactory.Instance, true));
        }

        private static string Compare(string field, object value, DbFieldComparer comparer, SqlValues v)
        {
            if (value is IEnumerable list && !(value is string) && !(value is byte[]))
            {
                if (comparer != DbFieldComparer.Equal && comparer != DbFieldComparer.NotEqual)
                {
                    throw new ArgumentException("Een lijst van waarden kan alleen op gelijk of ongelijk worden vergeleken.", nameof(comparer));
                }
                List<string> items = list.Cast<object>().Select(v.Add).ToList();
                bool not = comparer == DbFieldComparer.NotEqual;
                if (items.Count == 0)
                {
                    return not ? "1=1" : "1=0";
                }
                return field + (not ? " NOT IN (" : " IN (") + string.Join(",", items) + ")";
            }
            if (value == null || value is DBNull)
            {
                return field + (comparer == DbFieldComparer.NotEqual ? " IS NOT NULL" : " IS NULL");
            }
            return field + Operator(comparer) + v.Add(value);
        }

        private static string Operator(DbFieldComparer comparer)
        {
            switch (comparer)
            {
                case DbFieldComparer.Equal: return "=";
                case DbFieldComparer.NotEqual: return "<>";
                case DbFieldComparer.GreaterThan: return ">";
                case DbFieldComparer.GreaterThanOrEqual: return ">=";
                case DbFieldComparer.LessThan: return "<";
                case DbFieldComparer.LessThanOrEqual: return "<=";
                default: throw new ArgumentOutOfRangeException(nameof(comparer));
            }
        }
    }
}
