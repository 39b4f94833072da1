/*
 * Reads the column layout of every base table in the factory's current database from
 * information_schema, then writes a UTF-8 script that drops, recreates and refills each table. The
 * target chooses the dialect: MySQL keeps the source column types and backtick names, while SQL
 * Server gets mapped types, bracketed names and N'' strings. GenerateFile drives the steps:
 * ReadColumns builds a map from table to columns, then for each table CreateTable writes the DDL
 * and WriteRows writes one INSERT per row, with Literal formatting each value by its MySQL data
 * type. The source must be MySQL whatever the target.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Norlania.DataAccess.DataCommands;
using Norlania.DataAccess.DataCommands.WhereClause;

namespace UriosCommon.DatabaseLayer.Schema
{
    /// <summary>
    /// Writes the program's database (a MySQL/MariaDB one) as an SQL script that makes it again:
    /// every table with its rows, for MySQL/MariaDB or for Microsoft SQL Server.
    /// </summary>
    public class ScriptGenerator
    {
        /// <summary>
        /// One row of information_schema.COLUMNS. DataType is the lowercase base type, such as
        /// decimal, used for mapping, and ColumnType is the full MySQL definition, such as
        /// decimal(10,2) or tinyint(1), copied unchanged for a MySQL target. Length, Precision and
        /// Scale are 0 where the column has none.
        /// </summary>
        private sealed class ColumnInfo
        {
            public string Name;
            public string DataType;
            public string ColumnType;
            public long Length;
            public int Precision;
            public int Scale;
            public bool Nullable;
            public bool IsKey;
        }

        private readonly string _fileName;
        private readonly DataCommandFactoryBase.DatabaseBackend _target;
        private readonly DataCommandFactoryBase _factory;

        /// <summary>
        /// Reads from the shared DataCommandFactory.Instance.
        /// </summary>
        public ScriptGenerator(string fileName, DataCommandFactoryBase.DatabaseBackend target)
            : this(fileName, target, DataCommandFactory.Instance)
        {
        }

        public ScriptGenerator(string fileName, DataCommandFactoryBase.DatabaseBackend target, DataCommandFactoryBase factory)
        {
            _fileName = fileName;
            _target = target;
            _factory = factory;
        }

        /// <summary>
        /// Any target other than MySQL is written in SQL Server dialect.
        /// </summary>
        private bool ForMySql => _target == DataCommandFactoryBase.DatabaseBackend.MySQL;

        public void GenerateFile()
        {
            // Only the source is checked here; the information_schema queries and the type names
            // read below are MySQL ones.
            if (!_factory.IsMySQL)
                throw new NotSupportedException("Een SQL-script kan alleen van een MySQL- of MariaDB-database worden gemaakt.");

            Dictionary<string, List<ColumnInfo>> tables = ReadColumns();
            // Overwrites an existing file; UTF8Encoding(false) writes no byte order mark.
            using (var writer = new StreamWriter(_fileName, false, new UTF8Encoding(false)))
            {
                // Header comment with the local time, formatted with invariant digits so it does
                // not depend on the machine's culture.
                writer.WriteLine("-- Urios database " + _factory.Database + ", " + DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
                // Only MySQL gets SET NAMES; SQL Server output relies on N'' literals for Unicode
                // text.
                if (ForMySql)
                    writer.WriteLine("SET NAMES utf8mb4;");
                foreach (KeyValuePair<string, List<ColumnInfo>> table in tables)
                {
                    writer.WriteLine();
                    writer.WriteLine(CreateTable(table.Key, table.Value));
                    WriteRows(writer, table.Key, table.Value);
                }
            }
        }

        private Dictionary<string, List<ColumnInfo>> ReadColumns()
        {
            // Groups columns by table name, compared case-insensitively.
            var tables = new SortedDictionary<string, List<ColumnInfo>>(StringComparer.OrdinalIgnoreCase);
            using (IDbSelectCommand select = _factory.GetSelectDataCommand())
            {
                select.TableName = "information_schema.COLUMNS";
                foreach (string field in new[] { "TABLE_NAME", "COLUMN_NAME", "DATA_TYPE", "COLUMN_TYPE", "IS_NULLABLE", "COLUMN_KEY" })
                    select.AddField(field);
                // COALESCE turns missing lengths and precisions, as on an int or date column, into
                // 0, so the reads below never meet NULL.
                select.AddFieldAs("COALESCE(CHARACTER_MAXIMUM_LENGTH, 0)", "Length");
                select.AddFieldAs("COALESCE(NUMERIC_PRECISION, 0)", "NumericPrecision");
                select.AddFieldAs("COALESCE(NUMERIC_SCALE, 0)", "NumericScale");
                select.Where.AddWhere("TABLE_SCHEMA", _factory.Database);
                // The subquery keeps only names that are base tables of the same schema, which
                // leaves views out.
                select.Where.AddWhereIn("TABLE_NAME", "information_schema.TABLES", "TABLE_NAME",
                    new Condition { FieldName = "TABLE_SCHEMA", Value = _factory.Database },
                    new Condition { FieldName = "TABLE_TYPE", Value = "BASE TABLE" });
                // Ordering by table and then position makes each table's columns arrive together
                // and in definition order, which the CREATE TABLE and INSERT column lists follow.
                select.AddOrderByField("TABLE_NAME");
                select.AddOrderByField("ORDINAL_POSITION");
                select.Execute();
                while (select.Read())
                {
                    string table = select.GetString("TABLE_NAME");
                    // The first column seen for a table creates its list.
                    if (!tables.TryGetValue(table, out List<ColumnInfo> columns))
                        tables.Add(table, columns = new List<ColumnInfo>());
                    columns.Add(new ColumnInfo
                    {
                        Name = select.GetString("COLUMN_NAME"),
                        DataType = select.GetString("DATA_TYPE").ToLowerInvariant(),
                        ColumnType = select.GetString("COLUMN_TYPE"),
                        Nullable = select.GetString("IS_NULLABLE") == "YES",
                        IsKey = select.GetString("COLUMN_KEY") == "PRI",
                        Length = (long)select.GetDecimal("Length"),
                        Precision = select.GetInteger("NumericPrecision"),
                        Scale = select.GetInteger("NumericScale"),
                    });
                }
            }
            return new Dictionary<string, List<ColumnInfo>>(tables);
        }

        /// <summary>
        /// Quotes an identifier: `x` for MySQL, [x] for SQL Server.
        /// </summary>
        private string Name(string name) => ForMySql ? "`" + name + "`" : "[" + name + "]";

        private string CreateTable(string table, List<ColumnInfo> columns)
        {
            // One line per column, such as `Amount` decimal(10,2) NOT NULL.
            var lines = columns.Select(c => "    " + Name(c.Name) + " " + TypeOf(c) + (c.Nullable ? " NULL" : " NOT NULL")).ToList();
            // All PRI columns, in ordinal order, form one composite key.
            List<string> keys = columns.Where(c => c.IsKey).Select(c => Name(c.Name)).ToList();
            if (keys.Count > 0)
                lines.Add("    PRIMARY KEY (" + string.Join(", ", keys) + ")");
            string create = "CREATE TABLE " + Name(table) + " (" + Environment.NewLine + string.Join("," + Environment.NewLine, lines) + Environment.NewLine + ");";
            // A drop comes before each CREATE, so running the script replaces existing tables; on
            // SQL Server, OBJECT_ID with type U checks for a user table first.
            return ForMySql
                ? "DROP TABLE IF EXISTS " + Name(table) + ";" + Environment.NewLine + create
                : "IF OBJECT_ID(N'" + table + "', N'U') IS NOT NULL DROP TABLE " + Name(table) + ";" + Environment.NewLine + create;
        }

        private string TypeOf(ColumnInfo column)
        {
            // A MySQL target reuses the exact source definition, including unsigned and display
            // widths.
            if (ForMySql)
                return column.ColumnType;
            switch (column.DataType)
            {
                case "char":
                    return "NCHAR(" + column.Length + ")";
                case "varchar":
                    // SQL Server allows NVARCHAR(n) only up to 4000, so varchar(255) gives
                    // NVARCHAR(255) and varchar(5000) gives NVARCHAR(MAX).
                    return column.Length > 4000 ? "NVARCHAR(MAX)" : "NVARCHAR(" + column.Length + ")";
                case "text":
                case "mediumtext":
                case "longtext":
                case "tinytext":
                    return "NVARCHAR(MAX)";
                case "tinyint":
                    // tinyint(1) is MySQL's boolean form and becomes BIT; other tinyints become
                    // SMALLINT because SQL Server's TINYINT holds no negative values.
                    return column.ColumnType.StartsWith("tinyint(1)", StringComparison.OrdinalIgnoreCase) ? "BIT" : "SMALLINT";
                case "smallint":
                    return "SMALLINT";
                case "int":
                case "mediumint":
                    return "INT";
                case "bigint":
                    return "BIGINT";
                case "decimal":
                    return "DECIMAL(" + column.Precision + "," + column.Scale + ")";
                // MySQL float is single precision, which is SQL Server REAL, and MySQL double is
                // double precision, which is SQL Server FLOAT.
                case "float":
                    return "REAL";
                case "double":
                    return "FLOAT";
                case "date":
                    return "DATE";
                case "datetime":
                // Both go to DATETIME2, which holds the seven fractional digits Literal writes.
                case "timestamp":
                    return "DATETIME2";
                case "time":
                    return "TIME";
                case "blob":
                case "mediumblob":
                case "longblob":
                case "tinyblob":
                case "binary":
                case "varbinary":
                    return "VARBINARY(MAX)";
                default:
                    // Any type not listed, such as enum or json, ends generation with this
                    // exception while the file is only partly written.
                    throw new NotSupportedException(string.Format("Kolom {0} heeft een onbekend type ({1}).", column.Name, column.ColumnType));
            }
        }

        /// <summary>
        /// Selects every column of the table, in ReadColumns order, and writes a statement for each
        /// row as it is read, so rows are not held in memory.
        /// </summary>
        private void WriteRows(StreamWriter writer, string table, List<ColumnInfo> columns)
        {
            // Shared prefix whose column list has the same order as the values Literal appends for
            // each row.
            string insert = "INSERT INTO " + Name(table) + " (" + string.Join(", ", columns.Select(c => Name(c.Name))) + ") VALUES (";
            using (IDbSelectCommand select = _factory.GetSelectDataCommand())
            {
                select.TableName = table;
                foreach (ColumnInfo column in columns)
                    select.AddField(column.Name);
                select.Execute();
                while (select.Read())
                    writer.WriteLine(insert + string.Join(", ", columns.Select(c => Literal(select, c))) + ");");
            }
        }

        /// <summary>
        /// Formats one column of the current row as an SQL literal for the target, chosen by the
        /// column's MySQL data type.
        /// </summary>
        private string Literal(IDbSelectCommand select, ColumnInfo column)
        {
            // NULL is checked first for every type, so the typed getters below only see values.
            if (select.IsNull(column.Name))
                return "NULL";
            switch (column.DataType)
            {
                case "tinyint":
                case "smallint":
                case "int":
                case "mediumint":
                case "bigint":
                case "decimal":
                case "float":
                case "double":
                    // All numeric types go through decimal and invariant formatting, so 3.5 prints
                    // as 3.5 with a dot whatever the culture.
                    return select.GetDecimal(column.Name).ToString(CultureInfo.InvariantCulture);
                case "date":
                    return "'" + select.GetDateTime(column.Name).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";
                case "datetime":
                case "timestamp":
                    // MySQL gets a space and six fractional digits; SQL Server gets the ISO form
                    // with a T and seven digits, matching DATETIME2.
                    return "'" + select.GetDateTime(column.Name).ToString(ForMySql ? "yyyy-MM-dd HH:mm:ss.ffffff" : "yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture) + "'";
                case "blob":
                case "mediumblob":
                case "longblob":
                case "tinyblob":
                case "binary":
                case "varbinary":
                    byte[] bytes = select.GetByteArray(column.Name);
                    // Bytes become hex, so bytes 0A and FF give 0x0AFF; an empty value is written
                    // as '' for MySQL and 0x for SQL Server.
                    return bytes.Length == 0 ? (ForMySql ? "''" : "0x") : "0x" + BitConverter.ToString(bytes).Replace("-", string.Empty);
                default:
                    string text = select.GetString(column.Name).Replace("'", "''");
                    // Both targets double single quotes. MySQL also doubles backslashes because it
                    // reads them as escapes, so it's a\b becomes 'it''s a\\b'. SQL Server takes
                    // backslashes literally and gets the N prefix for Unicode.
                    return ForMySql ? "'" + text.Replace("\\", "\\\\") + "'" : "N'" + text + "'";
            }
        }
    }
}
