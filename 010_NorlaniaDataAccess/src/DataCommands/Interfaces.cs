using System;
using System.Collections.Generic;
using Norlania.Library.DataTypes;

namespace Norlania.DataAccess.DataCommands
{
    /// <summary>A command with a WHERE clause.</summary>
    public interface IDbWhereClause
    {
        WhereConditions Where { get; }
    }

    public interface IDbSelectCommand : IDbWhereClause, IDisposable
    {
        /// <summary>The FROM part: one table, or any table expression such as "Activities,Cases".</summary>
        string TableName { get; set; }
        bool Distinct { get; set; }
        /// <summary>At most this many rows; zero for all.</summary>
        int Top { get; set; }
        /// <summary>Index names the database must not use for the main table.</summary>
        List<string> IgnoreIndex { get; }
        WhereConditions Having { get; }
        /// <summary>The statement with its values written out as literals.</summary>
        string CommandText { get; }

        void AddField(string field);
        void AddFieldAs(string expression, string alias);
        /// <summary>Adds 1 AS alias when the field holds text, else 0.</summary>
        void AddHasDataAs(string field, string alias);
        /// <summary>SUM(field) AS SumOf + field.</summary>
        void AddSum(string field);
        void AddSumAs(string expression, string alias);
        /// <summary>MIN(field) AS MinOf + field.</summary>
        void AddMin(string field);
        /// <summary>MAX(field) AS MaxOf + field.</summary>
        void AddMax(string field);
        /// <summary>COUNT(field) AS CountOf + field.</summary>
        void AddCount(string field);
        void AddGroupByField(string field);
        /// <summary>Groups by every plain field added so far.</summary>
        void AddGroupByFields();
        void AddOrderByField(string field, bool ascending = true);
        /// <summary>INNER JOIN table ON field1=field2; excludeDeleted also requires table + "IsDeleted"=0.</summary>
        void AddInnerJoin(string table, string field1, string field2, bool excludeDeleted = false);
        void AddLeftJoin(string table, string field1, string field2, bool excludeDeleted = false);

        void Execute();
        /// <summary>Runs the given statement instead of the built one.</summary>
        void Execute(string statement);
        bool Read();
        int ReadScalarAsInteger();
        decimal ReadScalarAsDecimal();
        DateTime ReadScalarAsDateTime();

        bool IsNull(string field);
        string GetString(string field);
        string GetString(int index);
        Guid GetGuid(string field);
        decimal GetDecimal(string field);
        int GetInteger(string field);
        byte GetByte(string field);
        float GetFloat(string field);
        bool GetBoolean(string field);
        Trivalent GetTrivalent(string field);
        DateTime GetDateTime(string field);
        DateTime GetDateTime(int index);
        byte[] GetByteArray(string field);
    }

    /// <summary>What insert and update commands share.</summary>
    public interface IDbInsertOrUpdateCommand : IDisposable
    {
        string TableName { get; set; }
        void AddValue(string field, object value);
        /// <summary>Returns the number of rows written.</summary>
        int Execute();
    }

    public interface IDbInsertCommand : IDbInsertOrUpdateCommand { }

    public interface IDbUpdateCommand : IDbInsertOrUpdateCommand, IDbWhereClause { }

    public interface IDbDeleteCommand : IDbWhereClause, IDisposable
    {
        string TableName { get; set; }
        int Execute();
    }

    /// <summary>Runs a stored procedure (ProcedureName) or a statement (CommandText).</summary>
    public interface IDbExecuteCommand : IDisposable
    {
        string ProcedureName { get; set; }
        string CommandText { get; set; }
        void AddParameter(string name, object value);
        int Execute();
    }
}
