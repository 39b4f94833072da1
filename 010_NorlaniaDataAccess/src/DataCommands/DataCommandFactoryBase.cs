/*
 * Keeps one connection string for either MySQL or SQL Server and runs every statement through Run,
 * which opens a connection per call or borrows the open connection of the current thread's
 * transaction. BeginTransaction, CommitTransaction and RollbackTransaction share that per-thread
 * state with Run and AfterCommit, so each call on a thread sees the transaction the earlier calls
 * made. ConvertToSqlValue and ToDbValue turn .NET values into SQL literals or parameter values for
 * the selected backend. Static helpers build and test connection strings, and
 * IsConnectionException sorts exceptions into connection failures and others.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading;
using MySqlConnector;
using Norlania.Library.DataTypes;

namespace Norlania.DataAccess.DataCommands
{
    /// <summary>
    /// Makes the data commands for one database and runs them. Outside a transaction every
    /// statement uses its own pooled connection; a transaction belongs to the thread that began it.
    /// </summary>
    public abstract class DataCommandFactoryBase
    {
        public enum DatabaseBackend
        {
            MySQL,
            MicrosoftSQL,
            /// <summary>
            /// An alias with the same value as MicrosoftSQL, so IsMicrosoftSQL is true whichever of
            /// the two names was assigned.
            /// </summary>
            SqlServer = MicrosoftSQL
        }

        /// <summary>
        /// Depth counts the BeginTransaction calls that have not yet been matched by a
        /// CommitTransaction; AfterCommit collects the actions to run once the outermost commit
        /// succeeds.
        /// </summary>
        private sealed class TransactionState
        {
            public DbConnection Connection;
            public DbTransaction Transaction;
            public int Depth;
            public readonly List<Action> AfterCommit = new List<Action>();
        }

        /// <summary>
        /// Each thread sees only its own value, so Run on another thread does not use this
        /// transaction and opens a connection of its own.
        /// </summary>
        private readonly ThreadLocal<TransactionState> _transaction = new ThreadLocal<TransactionState>();
        /// <summary>
        /// An empty string means no database is configured: CreateConnection then throws, and
        /// Database returns empty.
        /// </summary>
        private string _connectionString = string.Empty;

        /// <summary>Set by LocalConfig from its settings: the server, database and port of the Urios cloud database.</summary>
        public static string UriosCloudServer { get; set; }
        public static string UriosCloudDatabase { get; set; }
        public static uint UriosCloudPort { get; set; } = 3306;

        public DatabaseBackend Backend { get; set; } = DatabaseBackend.MySQL;
        public bool IsMySQL => Backend == DatabaseBackend.MySQL;
        public bool IsMicrosoftSQL => Backend == DatabaseBackend.MicrosoftSQL;

        /// <summary>The name of the database in the connection string.</summary>
        public string Database
        {
            get
            {
                if (string.IsNullOrEmpty(_connectionString)) return string.Empty;
                return IsMySQL ? new MySqlConnectionStringBuilder(_connectionString).Database
                               : new SqlConnectionStringBuilder(_connectionString).InitialCatalog;
            }
        }

        public void SetMySqlConnectionString(string connectionString)
        {
            Backend = DatabaseBackend.MySQL;
            // A null argument is stored as empty. Choosing the backend here also changes how
            // ConvertToSqlValue formats dates and escapes text.
            _connectionString = connectionString ?? string.Empty;
        }

        public void SetMsSqlConnectionString(string connectionString)
        {
            Backend = DatabaseBackend.MicrosoftSQL;
            _connectionString = connectionString ?? string.Empty;
        }

        public string GetDatabaseConnectionString()
        {
            return _connectionString;
        }

        /// <summary>
        /// Each call returns a new command object bound to this factory.
        /// </summary>
        public IDbSelectCommand GetSelectDataCommand() => new SelectDataCommand(this);
        public IDbInsertCommand GetInsertDataCommand() => new InsertDataCommand(this);
        public IDbUpdateCommand GetUpdateDataCommand() => new UpdateDataCommand(this);
        public IDbDeleteCommand GetDeleteDataCommand() => new DeleteDataCommand(this);
        public IDbExecuteCommand GetExecuteCommand() => new ExecuteDataCommand(this);

        public DateTime GetServerTime()
        {
            // On MySQL to the whole second, as the DATETIME columns keep the modification times: a
            // change in the same second as a read then counts as newer than the read.
            return Run(IsMySQL ? "SELECT NOW()" : "SELECT SYSDATETIME()", null, CommandType.Text,
                       command => Convert.ToDateTime(command.ExecuteScalar(), CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Runs a statement as given and returns the number of rows it changed; with throwOnError
        /// false a database error gives -1 instead of an exception.
        /// </summary>
        public int ExecuteCommand(string commandText, bool throwOnError = true)
        {
            // Only a DbException becomes -1; the InvalidOperationException for a missing
            // connection string is still thrown even when throwOnError is false.
            try
            {
                return Run(commandText, null, CommandType.Text, command => command.ExecuteNonQuery());
            }
            catch (DbException) when (!throwOnError)
            {
                return -1;
            }
        }

        #region Transactions

        public bool InTransaction => _transaction.Value != null;

        /// <summary>Runs the action now, or when a transaction runs on this thread, after its commit (not after a rollback).</summary>
        public void AfterCommit(Action action)
        {
            TransactionState state = _transaction.Value;
            // With no transaction the action runs synchronously, so its exceptions reach the
            // caller.
            if (state == null) action();
            else state.AfterCommit.Add(action);
        }

        /// <summary>
        /// Starts a transaction on this thread, or joins the running one (committed by the outermost
        /// CommitTransaction). Returns null when no connection could be opened.
        /// </summary>
        public DbTransaction BeginTransaction()
        {
            TransactionState state = _transaction.Value;
            if (state != null)
            {
                // A nested call joins the running transaction: after two BeginTransaction calls
                // Depth is 2, and the first CommitTransaction only lowers it to 1.
                state.Depth++;
                return state.Transaction;
            }
            // An InvalidOperationException from a missing connection string is not caught here and
            // reaches the caller.
            DbConnection connection = CreateConnection();
            try
            {
                connection.Open();
                state = new TransactionState { Connection = connection, Transaction = connection.BeginTransaction(), Depth = 1 };
            }
            catch (DbException)
            {
                connection.Dispose();
                return null;
            }
            // The state is stored only after Open and BeginTransaction both succeed, so a failure
            // leaves the thread without a transaction.
            _transaction.Value = state;
            return state.Transaction;
        }

        public void CommitTransaction()
        {
            TransactionState state = _transaction.Value;
            // The pre-decrement means only the call that brings Depth to 0 commits; a call without
            // a running transaction does nothing.
            if (state == null || --state.Depth > 0) return;
            try
            {
                state.Transaction.Commit();
            }
            finally
            {
                // The state is cleared even when Commit throws; the exception then skips the
                // AfterCommit actions.
                EndTransaction(state);
            }
            // The actions run after the state is cleared, so an action that calls AfterCommit runs
            // at once and its statements get fresh connections.
            state.AfterCommit.ForEach(action => action());
        }

        /// <summary>Rolls back the whole running transaction, however deeply it was joined.</summary>
        public void RollbackTransaction()
        {
            TransactionState state = _transaction.Value;
            if (state == null) return;
            try
            {
                // Depth is ignored: an inner rollback ends the whole transaction, its AfterCommit
                // actions are dropped, and a later outer CommitTransaction finds no state and
                // returns.
                state.Transaction.Rollback();
            }
            finally
            {
                EndTransaction(state);
            }
        }

        private void EndTransaction(TransactionState state)
        {
            // The state is cleared before disposing, so the thread is free for a new transaction
            // even if Dispose throws.
            _transaction.Value = null;
            state.Transaction.Dispose();
            state.Connection.Dispose();
        }

        #endregion

        #region Values

        /// <summary>
        /// Writes a value as an SQL literal, escaped for this backend. A Guid is written without
        /// hyphens when compactGuids is set; text, dates and Guids are quoted unless
        /// addQuotesAroundValues is false.
        /// </summary>
        public string ConvertToSqlValue(object value, bool compactGuids = false, bool addQuotesAroundValues = true)
        {
            // Normalised first: null becomes DBNull, an enum becomes its number, a char or
            // IDataValue becomes a string that is then quoted and escaped below.
            value = ToDbValue(value);
            string Quote(string text) => addQuotesAroundValues ? "'" + text + "'" : text;
            switch (value)
            {
                case DBNull _:
                    return "NULL";
                case bool b:
                    return b ? "1" : "0";
                case Guid g:
                    // "N" gives 32 hex digits with no hyphens, "D" the hyphenated form.
                    return Quote(g.ToString(compactGuids ? "N" : "D"));
                case DateTime d:
                    // MySQL gets a dashed date with microseconds; SQL Server gets the yyyyMMdd
                    // form with milliseconds.
                    return Quote(d.ToString(IsMySQL ? "yyyy-MM-dd HH:mm:ss.ffffff" : "yyyyMMdd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                case byte[] bytes:
                    // An empty array becomes '' even when addQuotesAroundValues is false;
                    // otherwise a hex literal, e.g. bytes 0x0A, 0xFF give 0x0AFF.
                    return bytes.Length == 0 ? "''" : "0x" + BitConverter.ToString(bytes).Replace("-", "");
            }
            TypeCode code = Type.GetTypeCode(value.GetType());
            // This range covers the integer types, float, double and decimal; invariant culture
            // writes them unquoted with a dot, e.g. 1.5m gives 1.5.
            if (code >= TypeCode.SByte && code <= TypeCode.Decimal)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            // Single quotes are doubled for both backends, e.g. it's becomes 'it''s'; MySQL also
            // needs backslashes doubled and NUL escaped, as it reads backslash escapes in string
            // literals.
            string s = Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''");
            return Quote(IsMySQL ? s.Replace("\\", "\\\\").Replace("\0", "\\0") : s);
        }

        /// <summary>The value as it goes into a parameter: enums as their number, null as DBNull.</summary>
        internal static object ToDbValue(object value)
        {
            switch (value)
            {
                case null:
                    return DBNull.Value;
                case Enum e:
                    // The enum becomes its underlying type, e.g. WwftDocumentType.CocStatement
                    // becomes the byte 3.
                    return Convert.ChangeType(e, Enum.GetUnderlyingType(e.GetType()), CultureInfo.InvariantCulture);
                case char c:
                    return c.ToString();
                case IDataValue dataValue:
                    return dataValue.GetSqlValue();
                default:
                    return value;
            }
        }

        #endregion

        #region Connections

        internal DbConnection CreateConnection()
        {
            if (string.IsNullOrEmpty(_connectionString))
            {
                throw new InvalidOperationException("Er is geen databaseverbinding ingesteld.");
            }
            if (IsMySQL)
            {
                // The option is added to a copy of the string; with it, MySqlConnector reads zero
                // dates as DateTime.MinValue instead of throwing.
                return new MySqlConnection(new MySqlConnectionStringBuilder(_connectionString) { ConvertZeroDateTime = true }.ConnectionString);
            }
            return new SqlConnection(_connectionString);
        }

        /// <summary>Runs one statement, on the thread's transaction when there is one.</summary>
        internal T Run<T>(string sql, IEnumerable<KeyValuePair<string, object>> parameters, CommandType type, Func<DbCommand, T> action)
        {
            TransactionState state = _transaction.Value;
            // The transaction's connection is already open, so it is opened only when new, and it
            // is disposed only when new; EndTransaction owns the other.
            DbConnection connection = state?.Connection ?? CreateConnection();
            try
            {
                if (state == null) connection.Open();
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.CommandType = type;
                    // The command must carry the thread's transaction; outside a transaction this
                    // is null.
                    command.Transaction = state?.Transaction;
                    foreach (KeyValuePair<string, object> parameter in parameters ?? Enumerable.Empty<KeyValuePair<string, object>>())
                    {
                        DbParameter p = command.CreateParameter();
                        p.ParameterName = parameter.Key;
                        // Values are set as passed; Run does not apply ToDbValue, so callers
                        // convert enums and nulls themselves.
                        p.Value = parameter.Value;
                        command.Parameters.Add(p);
                    }
                    // The action must be done with the command and any reader before it returns:
                    // the command is disposed and, outside a transaction, the connection closed
                    // right after.
                    return action(command);
                }
            }
            finally
            {
                if (state == null) connection.Dispose();
            }
        }

        public static string BuildMySqlConnectionString(string server, string database, uint port, string userId, string password)
        {
            // A null database becomes empty, so the connection opens without selecting one.
            return new MySqlConnectionStringBuilder { Server = server, Database = database ?? string.Empty, Port = port, UserID = userId, Password = password }.ConnectionString;
        }

        public static string BuildMsSqlConnectionString(string server, string database, bool trustedConnection, string userId, string password)
        {
            var builder = new SqlConnectionStringBuilder { DataSource = server, InitialCatalog = database, IntegratedSecurity = trustedConnection };
            // With integrated security the user and password are left out.
            if (!trustedConnection)
            {
                builder.UserID = userId;
                builder.Password = password;
            }
            return builder.ConnectionString;
        }

        /// <summary>The cloud database is reached over the internet, so only over TLS.</summary>
        public static string BuildUriosCloudDbConnectionString(string userId, string password)
        {
            if (string.IsNullOrWhiteSpace(UriosCloudServer))
            {
                throw new InvalidOperationException("Er is geen server voor de Urios Cloud Database ingesteld.");
            }
            // The built string is parsed again only to add SslMode Required.
            return new MySqlConnectionStringBuilder(BuildMySqlConnectionString(UriosCloudServer, UriosCloudDatabase, UriosCloudPort, userId, password))
                   { SslMode = MySqlSslMode.Required }.ConnectionString;
        }

        public static bool TestMySqlConnectionString(string server, string database, uint port, string userId, string password, out string errorMessage)
        {
            return TestConnection(() => new MySqlConnection(BuildMySqlConnectionString(server, database, port, userId, password)), out errorMessage);
        }

        public static bool TestMsSqlConnectionString(string server, string database, bool trustedConnection, string userId, string password, out string errorMessage)
        {
            return TestConnection(() => new SqlConnection(BuildMsSqlConnectionString(server, database, trustedConnection, userId, password)), out errorMessage);
        }

        public static bool TestUriosCloudDbConnectionString(string userId, string password, out string errorMessage)
        {
            return TestConnection(() => new MySqlConnection(BuildUriosCloudDbConnectionString(userId, password)), out errorMessage);
        }

        private static bool TestConnection(Func<DbConnection> create, out string errorMessage)
        {
            try
            {
                using (DbConnection connection = create())
                {
                    connection.Open();
                }
                errorMessage = string.Empty;
                return true;
            }
            catch (Exception e) when (e is DbException || e is ArgumentException || e is InvalidOperationException)
            {
                errorMessage = e.Message;
                return false;
            }
        }

        #endregion
    }

    /// <summary>The factory of the program's own database, configured at start-up by LocalConfig.</summary>
    public class DataCommandFactory : DataCommandFactoryBase
    {
        public static DataCommandFactory Instance { get; } = new DataCommandFactory();
    }

    public static class DataAccessExceptionExtensions
    {
        /// <summary>
        /// SqlException.Number values that are treated as failures to reach the server.
        /// </summary>
        private static readonly int[] _sqlServerConnectionErrors = { -2, 53, 121, 233, 1205, 4060, 10053, 10054, 10060, 40197, 40501, 40613 };

        /// <summary>True when the exception, or one it wraps, means the database could not be reached.</summary>
        public static bool IsConnectionException(this Exception exception)
        {
            // The whole InnerException chain is checked, so a failure wrapped in another exception
            // still counts; any IOException counts, not only network ones.
            for (Exception e = exception; e != null; e = e.InnerException)
            {
                if (e is MySqlException mySql && (mySql.IsTransient || mySql.ErrorCode == MySqlErrorCode.UnableToConnectToHost))
                    return true;
                if (e is SqlException sql && _sqlServerConnectionErrors.Contains(sql.Number))
                    return true;
                if (e is System.Net.Sockets.SocketException || e is System.IO.IOException || e is TimeoutException)
                    return true;
            }
            return false;
        }
    }
}
