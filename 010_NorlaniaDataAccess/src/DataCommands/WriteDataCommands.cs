/*
 * Commands that change rows. WriteDataCommand collects field and value pairs and a table name. Its
 * Execute checks the table name, has the subclass build the statement in parameter mode, and runs
 * it through the factory as a non-query. Insert, Update and Delete differ only in BuildSql.
 * ExecuteDataCommand stands apart: it keeps its own named parameters and runs either a stored
 * procedure or a text statement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Norlania.DataAccess.DataCommands
{
    /// <summary>Base of the commands that change rows; every value goes in as a parameter.</summary>
    internal abstract class WriteDataCommand : IDisposable
    {
        protected readonly DataCommandFactoryBase Factory;
        protected readonly List<KeyValuePair<string, object>> Values = new List<KeyValuePair<string, object>>();

        protected WriteDataCommand(DataCommandFactoryBase factory)
        {
            Factory = factory;
        }

        public string TableName { get; set; }

        public void AddValue(string field, object value)
        {
            Values.Add(new KeyValuePair<string, object>(field, value));
        }

        public int Execute()
        {
            if (string.IsNullOrWhiteSpace(TableName))
            {
                // The table name is checked before anything is built, so an empty name never
                // reaches the database.
                throw new InvalidOperationException(GetType().Name + ": TableName is niet ingevuld.");
            }
            var values = new SqlValues(Factory, false);
            string sql = BuildSql(values);
            // Returns the result of ExecuteNonQuery as Run passes it back.
            return Factory.Run(sql, values.Parameters, CommandType.Text, command => command.ExecuteNonQuery());
        }

        protected abstract string BuildSql(SqlValues values);

        protected static string WhereSql(WhereConditions where, SqlValues values)
        {
            string sql = where.Render(values);
            // With no conditions there is no WHERE clause at all.
            return sql.Length > 0 ? " WHERE " + sql : string.Empty;
        }

        protected void RequireValues()
        {
            if (Values.Count == 0)
            {
                throw new InvalidOperationException(GetType().Name + ": er zijn geen waarden voor " + TableName + " toegevoegd.");
            }
        }

        public void Dispose()
        {
            Values.Clear();
        }
    }

    internal sealed class InsertDataCommand : WriteDataCommand, IDbInsertCommand
    {
        public InsertDataCommand(DataCommandFactoryBase factory) : base(factory) { }

        protected override string BuildSql(SqlValues values)
        {
            // An insert or update without values throws instead of producing invalid SQL.
            RequireValues();
            // For example, values (A, 1) and (B, null) give "INSERT INTO T (A, B) VALUES (@p0,
            // @p1)".
            return "INSERT INTO " + TableName + " (" + string.Join(", ", Values.Select(v => v.Key)) + ") VALUES ("
                   + string.Join(", ", Values.Select(v => values.Add(v.Value))) + ")";
        }
    }

    internal sealed class UpdateDataCommand : WriteDataCommand, IDbUpdateCommand
    {
        public UpdateDataCommand(DataCommandFactoryBase factory) : base(factory)
        {
            Where = new WhereConditions(factory);
        }

        public WhereConditions Where { get; }

        /// <summary>Without conditions every row of the table is updated.</summary>
        protected override string BuildSql(SqlValues values)
        {
            RequireValues();
            // SET is rendered before the conditions, so its values take the lowest parameter
            // numbers, as in "SET A=@p0 WHERE Id=@p1".
            string set = string.Join(", ", Values.Select(v => v.Key + "=" + values.Add(v.Value)));
            return "UPDATE " + TableName + " SET " + set + WhereSql(Where, values);
        }
    }

    internal sealed class DeleteDataCommand : WriteDataCommand, IDbDeleteCommand
    {
        public DeleteDataCommand(DataCommandFactoryBase factory) : base(factory)
        {
            Where = new WhereConditions(factory);
        }

        public WhereConditions Where { get; }

        protected override string BuildSql(SqlValues values)
        {
            // Delete needs no values, and without conditions it removes every row of the table.
            return "DELETE FROM " + TableName + WhereSql(Where, values);
        }
    }

    /// <summary>Runs a stored procedure when ProcedureName is set, else the statement in CommandText.</summary>
    internal sealed class ExecuteDataCommand : IDbExecuteCommand
    {
        private readonly DataCommandFactoryBase _factory;
        private readonly List<KeyValuePair<string, object>> _parameters = new List<KeyValuePair<string, object>>();

        public ExecuteDataCommand(DataCommandFactoryBase factory)
        {
            _factory = factory;
        }

        public string ProcedureName { get; set; }
        public string CommandText { get; set; }

        public void AddParameter(string name, object value)
        {
            // A missing "@" is added, so "Id" becomes "@Id"; the value goes through ToDbValue.
            _parameters.Add(new KeyValuePair<string, object>(name.StartsWith("@") ? name : "@" + name, DataCommandFactoryBase.ToDbValue(value)));
        }

        public int Execute()
        {
            // A procedure name takes precedence; CommandText is used only when ProcedureName is
            // blank.
            bool procedure = !string.IsNullOrWhiteSpace(ProcedureName);
            string sql = procedure ? ProcedureName : CommandText;
            if (string.IsNullOrWhiteSpace(sql))
            {
                throw new InvalidOperationException("ExecuteDataCommand: geen ProcedureName of CommandText ingevuld.");
            }
            return _factory.Run(sql, _parameters, procedure ? CommandType.StoredProcedure : CommandType.Text, command => command.ExecuteNonQuery());
        }

        public void Dispose()
        {
            // Clears the parameters, so the command must get new ones before it runs again.
            _parameters.Clear();
        }
    }
}
