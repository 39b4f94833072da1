/*
 * Builds a SELECT statement from fields, joins, WHERE and HAVING conditions, grouping, ordering
 * and a row limit, then runs it and keeps the result in memory. BuildSql assembles the text. The
 * SqlValues passed to it decides whether values become @p parameters (Execute) or escaped literals
 * (CommandText). Load runs the statement through the factory and copies every row plus a
 * case-insensitive map from column name to ordinal, then resets the cursor. Read, the Get methods
 * and the scalar readers work only on that copy: DBNull becomes null, and null becomes a default
 * for each type. Read and the scalar readers call Execute themselves when nothing is loaded yet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Norlania.Library.DataTypes;

namespace Norlania.DataAccess.DataCommands
{
    /// <summary>
    /// A SELECT statement built from fields, joins and conditions. Execute reads the whole result,
    /// so the connection is free again before the rows are walked with Read.
    /// </summary>
    public class SelectDataCommand : IDbSelectCommand
    {
        private readonly DataCommandFactoryBase _factory;
        /// <summary>
        /// The select list as it is rendered, with aliases.
        /// </summary>
        private readonly List<string> _fields = new List<string>();
        /// <summary>
        /// The same expressions without their " AS alias", which AddGroupByFields draws from; the
        /// aggregates added by AddSum, AddMin, AddMax and AddCount never enter it, so they are
        /// never grouped by.
        /// </summary>
        private readonly List<string> _plainFields = new List<string>();
        private readonly List<string> _joins = new List<string>();
        private readonly List<string> _groupBy = new List<string>();
        private readonly List<string> _orderBy = new List<string>();
        /// <summary>
        /// Null until Load has run and again after Dispose; Read and the scalar readers treat null
        /// as "execute first".
        /// </summary>
        private List<object[]> _rows;
        private Dictionary<string, int> _ordinals;
        /// <summary>
        /// -1 stands before the first row; Read moves it forward and stops at _rows.Count.
        /// </summary>
        private int _position = -1;

        public SelectDataCommand() : this(DataCommandFactory.Instance) { }

        internal SelectDataCommand(DataCommandFactoryBase factory)
        {
            _factory = factory;
            Where = new WhereConditions(factory);
            Having = new WhereConditions(factory);
        }

        public string TableName { get; set; }
        public bool Distinct { get; set; }
        public int Top { get; set; }
        public List<string> IgnoreIndex { get; } = new List<string>();
        public WhereConditions Where { get; }
        public WhereConditions Having { get; }
        /// <summary>
        /// Renders with literal values, so the text shows the values inline; every read builds the
        /// statement anew.
        /// </summary>
        public string CommandText => BuildSql(new SqlValues(_factory, true));

        #region Building

        public void AddField(string field)
        {
            _fields.Add(field);
            _plainFields.Add(field);
        }

        public void AddFieldAs(string expression, string alias)
        {
            // A sub-select used as a column gets parentheses, so "SELECT MAX(x) FROM t" with alias
            // M becomes "(SELECT MAX(x) FROM t) AS M".
            string sql = Wrap(expression);
            _fields.Add(sql + " AS " + alias);
            _plainFields.Add(sql);
        }

        public void AddHasDataAs(string field, string alias)
        {
            // Yields 0 for NULL and for an empty string, and 1 for anything else, such as 'x'.
            string sql = "CASE WHEN " + field + " IS NULL OR " + field + "='' THEN 0 ELSE 1 END";
            _fields.Add(sql + " AS " + alias);
            _plainFields.Add(sql);
        }

        /// <summary>
        /// The alias is "SumOf" plus the field as passed, so AddSum("Amount") gives "SUM(Amount) AS
        /// SumOfAmount".
        /// </summary>
        public void AddSum(string field) => AddSumAs(field, "SumOf" + field);
        public void AddSumAs(string expression, string alias) => _fields.Add("SUM(" + expression + ") AS " + alias);
        public void AddMin(string field) => _fields.Add("MIN(" + field + ") AS MinOf" + field);
        public void AddMax(string field) => _fields.Add("MAX(" + field + ") AS MaxOf" + field);
        public void AddCount(string field) => _fields.Add("COUNT(" + field + ") AS CountOf" + field);

        public void AddGroupByField(string field) => _groupBy.Add(field);

        /// <summary>Constants are left out: they need no grouping, and a number would be read as a column position.</summary>
        public void AddGroupByFields()
        {
            // Skips fields already grouped. For example, with plain fields A, 'x', 5 and B, and A
            // already grouped, only B is added.
            _groupBy.AddRange(_plainFields.Where(field => !_groupBy.Contains(field) && !IsConstant(field)));
        }

        private static bool IsConstant(string expression)
        {
            string text = expression.Trim();
            // Counts as constant: a number in invariant culture, such as "12.5", "-3" or "1,000",
            // or a text enclosed in single quotes, such as "'abc'".
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out _)
                   || (text.Length >= 2 && text[0] == '\'' && text[text.Length - 1] == '\'');
        }

        public void AddOrderByField(string field, bool ascending = true)
        {
            // A descending order appends " DESC", so ("Date", false) gives "Date DESC".
            _orderBy.Add(field + (ascending ? "" : " DESC"));
        }

        public void AddInnerJoin(string table, string field1, string field2, bool excludeDeleted = false)
        {
            AddJoin("INNER", table, field1, field2, excludeDeleted);
        }

        public void AddLeftJoin(string table, string field1, string field2, bool excludeDeleted = false)
        {
            AddJoin("LEFT", table, field1, field2, excludeDeleted);
        }

        private void AddJoin(string kind, string table, string field1, string field2, bool excludeDeleted)
        {
            // Each join starts with a space because BuildSql appends joins without a separator.
            // With excludeDeleted, table Cases adds "AND CasesIsDeleted=0", which relies on the
            // deleted column being named after the table.
            _joins.Add(" " + kind + " JOIN " + table + " ON " + field1 + "=" + field2 + (excludeDeleted ? " AND " + table + "IsDeleted=0" : ""));
        }

        private static string Wrap(string expression)
        {
            // Only a leading "SELECT " (any case, after leading spaces) counts as a sub-select.
            return expression.TrimStart().StartsWith("SELECT ", StringComparison.OrdinalIgnoreCase) ? "(" + expression + ")" : expression;
        }

        internal string BuildSql(SqlValues values)
        {
            // The dialect decides how Top is written: "SELECT DISTINCT TOP 10 ..." in general, but
            // "... LIMIT 10" at the end for MySQL. IGNORE INDEX is written only for MySQL.
            bool mySql = values.Factory.IsMySQL;
            var sql = new StringBuilder("SELECT ");
            if (Distinct) sql.Append("DISTINCT ");
            if (Top > 0 && !mySql) sql.Append("TOP ").Append(Top).Append(' ');
            // Without fields the statement selects *.
            sql.Append(_fields.Count == 0 ? "*" : string.Join(", ", _fields));
            if (!string.IsNullOrWhiteSpace(TableName))
            {
                sql.Append(" FROM ").Append(TableName);
                // The index list is used only when there is a table name and the dialect is MySQL;
                // otherwise it is dropped silently.
                if (IgnoreIndex.Count > 0 && mySql) sql.Append(" IGNORE INDEX (").Append(string.Join(", ", IgnoreIndex)).Append(')');
            }
            _joins.ForEach(join => sql.Append(join));
            // WHERE and HAVING share one SqlValues, and parameter names come from its running
            // count, so the order of rendering fixes the numbering: @p0, @p1 and so on go to WHERE
            // first.
            string where = Where.Render(values);
            if (where.Length > 0) sql.Append(" WHERE ").Append(where);
            if (_groupBy.Count > 0) sql.Append(" GROUP BY ").Append(string.Join(", ", _groupBy));
            string having = Having.Render(values);
            if (having.Length > 0) sql.Append(" HAVING ").Append(having);
            if (_orderBy.Count > 0) sql.Append(" ORDER BY ").Append(string.Join(", ", _orderBy));
            if (Top > 0 && mySql) sql.Append(" LIMIT ").Append(Top);
            return sql.ToString();
        }

        #endregion

        #region Running and reading

        public void Execute()
        {
            // Renders in parameter mode and passes the collected parameters along with the text.
            var values = new SqlValues(_factory, false);
            string sql = BuildSql(values);
            Load(sql, values.Parameters);
        }

        public void Execute(string statement)
        {
            // Runs the statement exactly as given, without parameters; fields, joins and
            // conditions set on this command play no part.
            Load(statement, null);
        }

        private void Load(string sql, IEnumerable<KeyValuePair<string, object>> parameters)
        {
            var rows = new List<object[]>();
            // Column names are looked up without regard to case.
            var ordinals = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            _factory.Run(sql, parameters, CommandType.Text, command =>
            {
                using (IDataReader reader = command.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // When two columns share a name, for example from two joined tables, the
                        // first one wins.
                        if (!ordinals.ContainsKey(reader.GetName(i))) ordinals.Add(reader.GetName(i), i);
                    }
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
                // The row count is handed back to Run.
                return rows.Count;
            });
            // The new result replaces the old one only after Run returns, so a failing query
            // leaves any earlier result in place.
            _rows = rows;
            _ordinals = ordinals;
            _position = -1;
        }

        public bool Read()
        {
            if (_rows == null) Execute();
            // The cursor stops at Count, so further Read calls after the last row keep returning
            // false.
            if (_position < _rows.Count) _position++;
            return _position < _rows.Count;
        }

        private object Scalar()
        {
            if (_rows == null) Execute();
            // Takes the first column of the first row; with no rows or no columns the value is
            // null, which the converters turn into 0 or DateTime.MinValue.
            object value = _rows.Count > 0 && _rows[0].Length > 0 ? _rows[0][0] : null;
            return value is DBNull ? null : value;
        }

        public int ReadScalarAsInteger() => ToInteger(Scalar());
        public decimal ReadScalarAsDecimal() => ToDecimal(Scalar());
        public DateTime ReadScalarAsDateTime() => ToDateTime(Scalar());

        private object[] CurrentRow()
        {
            // Fails before the first Read, after Read has returned false, and after Dispose.
            if (_rows == null || _position < 0 || _position >= _rows.Count)
            {
                throw new InvalidOperationException("Er is geen huidige rij; roep eerst Execute en Read aan.");
            }
            return _rows[_position];
        }

        private object Value(int index)
        {
            object value = CurrentRow()[index];
            return value is DBNull ? null : value;
        }

        private object Value(string field)
        {
            object[] row = CurrentRow();
            // Uses the map built by Load, so the field name may differ in case from the column
            // name.
            if (!_ordinals.TryGetValue(field, out int index))
            {
                throw new ArgumentException("Het veld " + field + " komt niet voor in het resultaat.", nameof(field));
            }
            return row[index] is DBNull ? null : row[index];
        }

        public bool IsNull(string field) => Value(field) == null;
        public string GetString(string field) => ToText(Value(field));
        public string GetString(int index) => ToText(Value(index));
        public Guid GetGuid(string field) => ToGuid(Value(field));
        public decimal GetDecimal(string field) => ToDecimal(Value(field));
        public int GetInteger(string field) => ToInteger(Value(field));
        /// <summary>
        /// A null value gives 0.
        /// </summary>
        public byte GetByte(string field) => Convert.ToByte(Value(field) ?? 0, CultureInfo.InvariantCulture);
        public float GetFloat(string field) => Convert.ToSingle(Value(field) ?? 0, CultureInfo.InvariantCulture);
        public bool GetBoolean(string field) => ToBoolean(Value(field));
        /// <summary>
        /// A null value gives Trivalent.Unknown; any other value is converted to a byte and cast to
        /// Trivalent.
        /// </summary>
        public Trivalent GetTrivalent(string field) => (Trivalent)Convert.ToByte(Value(field) ?? Trivalent.Unknown, CultureInfo.InvariantCulture);
        public DateTime GetDateTime(string field) => ToDateTime(Value(field));
        public DateTime GetDateTime(int index) => ToDateTime(Value(index));

        public byte[] GetByteArray(string field)
        {
            object value = Value(field);
            // Text is converted to its UTF-8 bytes, and null stays null; any other type must
            // already be a byte array or the cast throws.
            return value is string text ? Encoding.UTF8.GetBytes(text) : (byte[])value;
        }

        public void Dispose()
        {
            // Drops the result; the next Read or scalar read runs the statement again.
            _rows = null;
            _ordinals = null;
        }

        private static string ToText(object value)
        {
            if (value == null) return string.Empty;
            // Byte arrays are decoded as UTF-8; other values become invariant-culture text, so
            // 1.5m gives "1.5".
            return value is byte[] bytes ? Encoding.UTF8.GetString(bytes) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static Guid ToGuid(object value)
        {
            switch (value)
            {
                case null:
                    return Guid.Empty;
                case Guid guid:
                    return guid;
                // A 16-byte array is read with the Guid(byte[]) constructor; anything else goes
                // through ToText and Guid.Parse, where empty text gives Guid.Empty.
                case byte[] bytes when bytes.Length == 16:
                    return new Guid(bytes);
                default:
                    string text = ToText(value);
                    return text.Length == 0 ? Guid.Empty : Guid.Parse(text);
            }
        }

        private static decimal ToDecimal(object value) => value == null ? 0m : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        private static int ToInteger(object value) => value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);

        private static bool ToBoolean(object value)
        {
            // Text counts as true only when it is "1" or parses as true ("true" in any case); "0",
            // "yes" and "" give false.
            if (value is string text) return text == "1" || (bool.TryParse(text, out bool result) && result);
            return value != null && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        private static DateTime ToDateTime(object value)
        {
            switch (value)
            {
                case null:
                    return DateTime.MinValue;
                case DateTime date:
                    return date;
                case TimeSpan time:
                    // A time-only value becomes that time of day on DateTime.MinValue, so 13:30
                    // gives DateTime.MinValue plus 13.5 hours.
                    return DateTime.MinValue.Add(time);
                default:
                    return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
            }
        }

        #endregion
    }
}
