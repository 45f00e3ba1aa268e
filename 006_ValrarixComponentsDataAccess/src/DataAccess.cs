/*
 * Hands out connections to NexusDB databases and wraps ADO.NET calls on them. RagDataAccess turns
 * a product and alias type into a connection string through its alias resolver, then asks its own
 * RagNexusDbConnectionList for a connection, which the list caches by exact connection string.
 * Each RagNexusDbConnection opens itself in its constructor, is tied to the thread that created
 * it, and passes provider exceptions through AdjustExceptionMessage before rethrowing. A static
 * one-time step opens a fixed set of memory databases the first time a RagDataAccess is built with
 * the default constructor chain. Disposing a RagDataAccess disposes its list, which disposes and
 * forgets every cached connection.
 */
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.GlobalTypes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;

namespace Valrarix.Components.DataAccess
{
    /// <summary>
    /// Each instance owns a separate connection list, so two RagDataAccess objects never share
    /// cached connections.
    /// </summary>
    public class RagDataAccess :
        IRagDataAccess
    {
        #region Fields

        /// <summary>
        /// Guards Dispose so the connection list is disposed at most once, even if Dispose is
        /// called repeatedly.
        /// </summary>
        private bool _disposedValue = false;

        /// <summary>
        /// Owned by this instance and disposed only from Dispose(true), never from the finalizer.
        /// </summary>
        readonly IRagDbConnectionList _connectionList;

        private readonly IRagAliasResolver _aliasResolver;

        #endregion Fields



        #region Constructors

        /// <summary>
        /// Both public constructors chain here. It assigns a resolver with false first, and the
        /// chaining constructor then overwrites it, because a this() initializer runs before the
        /// calling constructor's body.
        /// </summary>
        private RagDataAccess()
        {
            _disposedValue = false;

            _connectionList = new RagNexusDbConnectionList();
            _aliasResolver = new RagAliasResolver(false);

            // Runs after the fields are set, so every public construction path triggers the
            // one-time memory database setup.
            CheckInitMemoryDbs();
        }

        /// <summary>
        /// Uses the given alias resolver and does not initialize the memory databases.
        /// </summary>
        /// <param name="resolver"></param>
        private RagDataAccess(IRagAliasResolver resolver)
        {
            // This constructor must not call CheckInitMemoryDbs. CheckInitMemoryDbs builds its
            // helper instance through this constructor while holding the lock, and because a
            // Monitor lock is reentrant on the same thread and the flag is still false, calling it
            // here would recurse without end.
            _aliasResolver = resolver;

            _disposedValue = false;

            _connectionList = new RagNexusDbConnectionList();
        }

        /// <summary>
        /// 
        /// Instantiate RagDataAccess for connection generation.
        /// 
        /// If UseIniFile is true, the INI-file is used to determine aliases,
        /// else the internally derived aliases are used.
        /// 
        /// </summary>
        public RagDataAccess(bool UseIniFile = true) : this()
        {
            // Replaces the placeholder resolver from this(). The memory database setup has already
            // run by this point, with its own resolver.
            _aliasResolver = new RagAliasResolver(UseIniFile);
        }

        public RagDataAccess(string pathToIniFile) : this()
        {
            // Same as the boolean constructor, but aliases come from the given INI path.
            _aliasResolver = new RagAliasResolver(pathToIniFile);
        }

        #endregion Constructors



        #region Private Members

        /// <summary>
        /// Shared by all instances and set only after all four memory connections were opened. If
        /// any of them throws, it stays false and the next construction tries again.
        /// </summary>
        private static bool _memDbInitialized = false;
        private static readonly object InitMemoryDbsLock = new();

        // this is done once, to make sure that the memory databases are created in NexusDb.
        static private void CheckInitMemoryDbs()
        {
            // Double-checked pattern: the outer test skips the lock once setup is done, and the
            // inner test stops a second thread that waited on the lock from repeating the work.
            if (!_memDbInitialized)
            {
                lock (InitMemoryDbsLock)
                {
                    if (!_memDbInitialized)
                    {
                        // Always uses internally derived aliases (false), whatever the instance
                        // being built was configured with. The using disposes the helper's list,
                        // which closes the four connections again once they have been opened.
                        using (var db = new RagDataAccess(new RagAliasResolver(false)))
                        {
                            // The returned connections are discarded, because opening them is the
                            // point. Each one is cached in the helper's list until the using ends.
                            db.GetNexusDbConnection(RagProduct.Administration, RagDbAliasType.Memory);
                            db.GetNexusDbConnection(RagProduct.Administration, RagDbAliasType.MemoryShared);

                            db.GetNexusDbConnection(RagProduct.Salesforce, RagDbAliasType.Memory);

                            db.GetNexusDbConnection(RagProduct.eMan, RagDbAliasType.Memory);
                        }

                        _memDbInitialized = true;
                    }
                }
            }
        }

        #endregion Private Members



        #region IRagDataAccess implementation

        /// <summary>
        /// Goes through the list's cached path, so repeated calls with the same server, port and
        /// name reuse one underlying connection, each time inside a new wrapper.
        /// </summary>
        public IRagDbConnection GetNexusDbConnection(string server, int port, string databaseName)
        {
            return new RagNexusDbConnectionWrapper(_connectionList.GetConnection(server, port, databaseName));
        }

        public bool ReconnectAll()
        {
            // Reconnects only the connections cached in this instance's list, and returns false on
            // the first failure.
            return _connectionList.ReconnectAll();
        }

        /// <summary>
        /// With disposing false, as called from the finalizer, the list is left alone and only the
        /// flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _connectionList.Dispose();
                }

                _disposedValue = true;
            }
        }
        ~RagDataAccess()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // The connection list has already been disposed, so the finalizer has nothing more to
            // do.
            GC.SuppressFinalize(this);
        }

        public IRagDbConnection GetNexusDbConnection(RagProduct context, RagDbAliasType aliasType = RagDbAliasType.AppDb)
        {
            // The cached path: the resolved connection string is the dictionary key, so the same
            // product and alias type return the same underlying connection on later calls.
            return new RagNexusDbConnectionWrapper(_connectionList.GetConnection(_aliasResolver.ResolveAlias(context, aliasType)));
        }

        public IRagDbConnection GetNexusDbConnection(string context, RagDbAliasType aliasType)
        {
            // Unlike the RagProduct overload, this calls GetNewConnection. That returns a cached
            // connection if one exists for the string, but never adds a new one to the list, so a
            // connection created here is not reconnected or disposed with the list.
            return new RagNexusDbConnectionWrapper(_connectionList.GetNewConnection(_aliasResolver.ResolveAlias(context, aliasType)));
        }

        /// <summary>
        /// Returns true if the alias resolver considers both databases identical.
        /// </summary>
        /// <param name="context1"></param>
        /// <param name="dbAliasType1"></param>
        /// <param name="context2"></param>
        /// <param name="dbAliasType2"></param>
        /// <returns></returns>
        public bool IsSameDatabase(RagProduct context1, RagDbAliasType dbAliasType1, RagProduct context2, RagDbAliasType dbAliasType2)
        {
            return _aliasResolver.IsSameDatabase(context1, dbAliasType1, context2, dbAliasType2);
        }

        public bool ContextExists(RagProduct context)
        {
            return _aliasResolver.ContextExists(context);
        }

        #endregion IRagDataAccess implementation
    }

    /// <summary>
    /// A single open NexusDB connection that may only be used from the thread that created it. Most
    /// members call CheckThread first, and provider exceptions are adjusted and rethrown unchanged.
    /// </summary>
    internal class RagNexusDbConnection :
        IRagDbConnection
    {
        #region Fields

        /// <summary>
        /// Captured at construction. CheckThread compares every later call against it.
        /// </summary>
        readonly int _threadId;

        private bool _disposedValue = false;

        private readonly string _connectionString;

        private readonly IDbConnection _connection;

        #endregion Fields



        #region Constructors

        public RagNexusDbConnection(string connectionString)
        {
            // Taken before validation, so the creating thread is fixed even if later steps fail.
            _threadId = Thread.CurrentThread.ManagedThreadId;

            CheckConnectionString(connectionString);

            _connectionString = connectionString;

            // The connection is opened here. If opening fails, the constructor throws and no
            // object is produced.
            _connection = CreateConnectionAndOpen(_connectionString);
        }
        #endregion Constructors



        #region Public and internal Properties (including ADO methods)

        /// <summary>
        /// Throws RagDataAccessException when called from any thread other than the creating one.
        /// This holds for every member that calls it, including Close and therefore Dispose(true).
        /// </summary>
        private void CheckThread()
        {
            if (Thread.CurrentThread.ManagedThreadId != _threadId)
            {
                throw new RagDataAccessException("Connection was instantiated for another thread.");
            }
        }

        public string ConnectionString
        {
            get
            {
                CheckThread();
                return _connectionString;
            }
        }

        public int ConnectionTimeout
        {
            get
            {
                CheckThread();
                return _connection.ConnectionTimeout;
            }
        }

        public string Database
        {
            get
            {
                CheckThread();
                return _connection.Database;
            }
        }

        public ConnectionState State
        {
            get
            {
                CheckThread();
                return _connection.State;
            }
        }

        /// <summary>
        /// Starts a transaction at the provider's default isolation level.
        /// </summary>
        public IDbTransaction BeginTransaction()
        {
            CheckThread();
            try
            {
                return _connection.BeginTransaction();
            }
            catch (Exception ex)
            {
                AdjustExceptionMessage(ex);
                throw;
            }
        }

        public IDbTransaction BeginTransaction(IsolationLevel il)
        {
            CheckThread();
            try
            {
                return _connection.BeginTransaction(il);
            }
            catch (Exception ex)
            {
                AdjustExceptionMessage(ex);
                throw;
            }
        }

        public void Close()
        {
            CheckThread();
            // Skips Close when the connection is already closed, so Close, Reconnect and Dispose
            // can be repeated without calling the provider again.
            if (_connection.State != ConnectionState.Closed)
            {
                try
                {
                    _connection.Close();
                }
                catch (Exception ex)
                {
                    AdjustExceptionMessage(ex);
                    throw;
                }
            }
        }

        public IDbCommand CreateCommand()
        {
            CheckThread();
            try
            {
                return _connection.CreateCommand();
            }
            catch (Exception ex)
            {
                AdjustExceptionMessage(ex);
                throw;
            }
        }

        /// <summary>
        /// The text is checked before CreateCommand, so an empty or whitespace command throws
        /// ArgumentException even on the wrong thread.
        /// </summary>
        public IDbCommand CreateCommand(string sqlCommand)
        {
            CheckSqlCommand(sqlCommand);

            IDbCommand genCmd = CreateCommand();
            genCmd.CommandText = sqlCommand;

            return genCmd;
        }

        /// <summary>
        /// Builds the command with the params overload, then looks up each created parameter by its
        /// prefixed name and records it under the unprefixed name. The caller can then set values
        /// on the returned list before executing.
        /// </summary>
        public IDbCommand CreateParametrizedCommand(string sqlCommand, RagRequestParam[] requestedParams, out IRagCommandParameterList generatedParameterList)
        {
            IDbCommand genCmd = CreateParametrizedCommand(sqlCommand, requestedParams);

            generatedParameterList = new RagCommandParameterList();

            foreach (var requestedParam in requestedParams)
            {
                // Must match the ':' prefix used by the params overload, or the lookup finds no
                // parameter.
                string paramName = ":" + requestedParam.ParamName;

                IDbDataParameter param = (IDbDataParameter)genCmd.Parameters[paramName];

                generatedParameterList.Add(requestedParam.ParamName, param);
            }

            return genCmd;
        }

        /// <summary>
        /// At least one parameter is required; a statement without parameters should use
        /// CreateCommand(string) instead.
        /// </summary>
        public IDbCommand CreateParametrizedCommand(string sqlCommand, params RagRequestParam[] requestedParams)
        {
            CheckSqlCommand(sqlCommand);

            if (requestedParams.Length == 0)
            {
                throw new ArgumentException("requestedParams can not be empty.");
            }

            IDbCommand genCmd = CreateCommand();
            genCmd.CommandText = sqlCommand;

            foreach (var item in requestedParams)
            {
                string paramName = ":" + item.ParamName;

                // A plain substring test. For example, requesting "id" passes when the text
                // contains ":idx" even if it has no ":id" on its own.
                if (sqlCommand.Contains(paramName))
                {
                    IDbDataParameter param = genCmd.CreateParameter();
                    param.ParameterName = paramName;
                    // DbType is set only when the request supplies one; otherwise the provider
                    // derives it from the value.
                    if (item.ParamDbType.HasValue)
                    {
                        param.DbType = item.ParamDbType.Value;
                    }
                    param.Value = item.Value;
                    genCmd.Parameters.Add(param);
                }
                else
                {
                    // Any requested name missing from the text aborts the whole call, even after
                    // earlier parameters were added.
                    throw new ArgumentException("sqlCommand does not contain requested parameter: " + item.ParamName);
                }
            }

            return genCmd;
        }

        public void Open()
        {
            CheckThread();
            // Open is skipped when the state is already Open, so calling it twice is harmless.
            if (_connection.State != ConnectionState.Open)
            {
                try
                {
                    _connection.Open();
                }
                catch (Exception ex)
                {
                    AdjustExceptionMessage(ex);
                    throw;
                }
            }
        }

        public void Reconnect()
        {
            CheckThread();
            // Close then Open on the same IDbConnection and connection string. Either step can
            // throw, and ReconnectAll in the list relies on that to report failure.
            Close();
            Open();
        }

        #endregion Public and internal Properties (including ADO methods)



        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Close calls CheckThread, so Dispose(true) from another thread throws, and
                    // the connection stays open and not marked disposed.
                    Close();
                }

                _disposedValue = true;
            }
        }
        ~RagNexusDbConnection()
        {
            // The finalizer passes false, so the underlying connection is not closed from the
            // finalizer thread.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members



        #region High-level Execution Methods

        public int ExecuteNonQuery(string sqlCommand)
        {
            return ExecuteNonQuery(sqlCommand, (IDbTransaction)null);
        }

        public int ExecuteNonQuery(string sqlCommand, IDbTransaction transaction)
        {
            CheckSqlCommand(sqlCommand);

            // This overload creates the command itself, so it disposes it after execution.
            // Commands passed in by the caller are never disposed here.
            using (IDbCommand command = CreateCommand())
            {
                command.CommandText = sqlCommand;
                return ExecuteNonQuery(command, transaction);
            }
        }

        public int ExecuteNonQuery(IDbCommand command)
        {
            return ExecuteNonQuery(command, null);
        }

        public int ExecuteNonQuery(IDbCommand command, IDbTransaction transaction)
        {
            // The message says empty, but this rejects only null.
            if (command == null)
            {
                throw new ArgumentException("command can not be empty.");
            }

            CheckThread();

            // Always assigned, so passing null clears any transaction a reused command still held.
            command.Transaction = transaction;

            try
            {
                return command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                AdjustExceptionMessage(ex);
                throw;
            }
        }

        public int ExecuteNonQuery(string sqlCommand, RagRequestParam[] commandParams)
        {
            return ExecuteNonQuery(sqlCommand, commandParams, null);
        }

        public int ExecuteNonQuery(string sqlCommand, RagRequestParam[] commandParams, IDbTransaction transaction)
        {
            CheckSqlCommand(sqlCommand);

            // The parameter list must be non-empty and every name must appear in the text, or
            // CreateParametrizedCommand throws before anything runs.
            var command = CreateParametrizedCommand(sqlCommand, commandParams);

            return ExecuteNonQuery(command, transaction);
        }

        /// <summary>
        /// Executes the statement and returns the first column of the first row as long,
        /// or 0 if there is no value.
        /// </summary>
        /// <param name="sqlCommand"></param>
        public long ExecuteScalar(string sqlCommand)
        {
            // A null transaction runs the statement outside any explicit transaction.
            return ExecuteScalar(sqlCommand, (IDbTransaction)null);
        }

        public long ExecuteScalar(string sqlCommand, IDbTransaction transaction)
        {
            CheckSqlCommand(sqlCommand);

            // Disposed after the scalar is read, like the ExecuteNonQuery string overload.
            using (IDbCommand command = CreateCommand())
            {
                command.CommandText = sqlCommand;
                return ExecuteScalar(command, transaction);
            }
        }

        public long ExecuteScalar(string sqlCommand, RagRequestParam[] commandParams)
        {
            return ExecuteScalar(sqlCommand, commandParams, null);
        }

        public long ExecuteScalar(string sqlCommand, RagRequestParam[] commandParams, IDbTransaction transaction)
        {
            CheckSqlCommand(sqlCommand);

            var command = CreateParametrizedCommand(sqlCommand, commandParams);

            return ExecuteScalar(command, transaction);
        }

        public long ExecuteScalar(IDbCommand command)
        {
            return ExecuteScalar(command, null);
        }

        /// <summary>
        /// Every ExecuteScalar overload ends here, so all of them share the null and DBNull
        /// handling and the 64-bit conversion.
        /// </summary>
        public long ExecuteScalar(IDbCommand command, IDbTransaction transaction)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            CheckThread();

            command.Transaction = transaction;

            object returnValue;
            try
            {
                returnValue = command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                AdjustExceptionMessage(ex);
                throw;
            }

            // A statement that returns no rows gives null, and a NULL column gives DBNull, so both
            // cases return 0. For example, count(*) returning int 3 gives 3L. A decimal 2.6 is
            // rounded by Convert.ToInt64 to 3, and a non-numeric string throws FormatException.
            long retVal = 0;

            if (returnValue != null && returnValue != DBNull.Value)
            {
                // The scalar is converted to a 64-bit integer, whatever numeric type it was
                // returned as. Null and DBNull give 0.
                retVal = Convert.ToInt64(returnValue);
            }

            return retVal;
        }

        public DataTable LoadDataTable(string sqlCommand)
        {
            return LoadDataTable(sqlCommand, (IDbTransaction)null);
        }

        public DataTable LoadDataTable(string sqlCommand, IDbTransaction transaction)
        {
            CheckSqlCommand(sqlCommand);
            using (IDbCommand command = CreateCommand())
            {
                command.CommandText = sqlCommand;
                // The transaction is set here and again in the overload called next, which assigns
                // it itself.
                command.Transaction = transaction;
                return LoadDataTable(command, transaction);
            }
        }

        public DataTable LoadDataTable(IDbCommand command)
        {
            return LoadDataTable(command, (IDbTransaction)null);
        }

        /// <summary>
        /// Every LoadDataTable overload ends here.
        /// </summary>
        public DataTable LoadDataTable(IDbCommand command, IDbTransaction transaction)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            CheckThread();

            command.Transaction = transaction;
            try
            {
                // DataTable.Load reads the reader to the end. The using closes the reader before
                // the table is returned, so the connection can take the next command.
                using (IDataReader dataReader = command.ExecuteReader())
                {
                    DataTable dataTable = new DataTable();
                    dataTable.Load(dataReader);

                    return dataTable;
                }
            }
            catch (Exception ex)
            {
                AdjustExceptionMessage(ex);
                throw;
            }
        }

        public DataTable LoadDataTable(string sqlCommand, RagRequestParam[] commandParams)
        {
            return LoadDataTable(sqlCommand, commandParams, null);
        }

        public DataTable LoadDataTable(string sqlCommand, RagRequestParam[] commandParams, IDbTransaction transaction)
        {
            CheckSqlCommand(sqlCommand);

            var command = CreateParametrizedCommand(sqlCommand, commandParams);

            return LoadDataTable(command, transaction);
        }

        #endregion High-level Execution Methods



        #region Checker

        /// <summary>
        /// Counts rows in the #TABLES system table whose TABLE_NAME equals the argument. Single
        /// quotes are doubled, so "O'Hara" becomes 'O''Hara' inside the literal. The result is true
        /// only for a count of exactly 1.
        /// </summary>
        public bool TableExists(string tableName)
        {
            return ExecuteScalar("SELECT count(*) FROM #TABLES WHERE TABLE_NAME = '" + tableName?.Replace("'", "''") + "'") == 1;
        }

        #endregion Checker



        #region Private/Helper

        private static void AdjustExceptionMessage(Exception ex)
        {
            // The exception object is changed in place. The callers then use a bare throw, which
            // keeps the original exception type and stack trace.
            ex.FixNexusAdoMsg();
        }

        private static void CheckArgumentIsNullOrWhitespace(string argumentToTest, string errorMessage)
        {
            // Null, empty and whitespace-only strings all fail with the same ArgumentException.
            if (string.IsNullOrWhiteSpace(argumentToTest))
            {
                throw new ArgumentException(errorMessage);
            }
        }

        private static void CheckConnectionString(string connectionString)
        {
            CheckArgumentIsNullOrWhitespace(connectionString, $"connectionString can not be empty.");
        }

        private static void CheckSqlCommand(string sqlCommand)
        {
            CheckArgumentIsNullOrWhitespace(sqlCommand, $"sqlCommand can not be empty.");
        }

        private static IDbConnection CreateConnectionAndOpen(string connectionString)
        {
            // Connections come from the NexusDB ADO.NET provider factory. A factory result of null
            // is reported below with the connection string in the message.
            IDbConnection connection = NexusDB.ADOProvider.NexusDBProviderFactory.Instance.CreateConnection();
            if (connection != null)
            {
                try
                {
                    connection.ConnectionString = connectionString;
                    // Opened immediately, so a new RagNexusDbConnection is usable at once or its
                    // constructor throws.
                    connection.Open();

                    return connection;
                }
                catch (Exception ex)
                {
                    AdjustExceptionMessage(ex);
                    throw;
                }
            }

            // else

            throw new RagDataAccessException("Could not create Connection for " + connectionString);
        }
        #endregion Private/Helper
    }

    /// <summary>
    /// Caches RagNexusDbConnection objects by connection string. It is owned by one RagDataAccess
    /// and disposes every cached connection when disposed.
    /// </summary>
    internal class RagNexusDbConnectionList : IRagDbConnectionList
    {
        #region Constructors

        public RagNexusDbConnectionList()
        {
            _connectionDict = new Dictionary<string, IRagDbConnection>();
        }

        #endregion Constructors



        #region IRagConDataAccess implementation

        public IRagDbConnection GetConnection(string server, int port, string databaseName)
        {
            if (string.IsNullOrWhiteSpace(server))
            {
                throw new ArgumentException("server can not be empty");
            }

            if (string.IsNullOrWhiteSpace(databaseName))
            {
                throw new ArgumentException("databaseName can not be empty.");
            }

            // Zero and negative ports are rejected; no upper bound is checked here.
            if (port < 1)
            {
                throw new ArgumentException("invalid value for port.");
            }

            // The connection string built here becomes the cache key, so identical server, port
            // and database values map to the same connection.
            string connectionString = RagNexusDbConnectionStringBuilder.GetConnectionString(server, port, databaseName);

            return GetOrCreateConnection(connectionString);
        }

        /// <summary>
        /// Keyed by exact connection string, so strings that differ only in spacing or order of
        /// settings are separate entries.
        /// </summary>
        private readonly Dictionary<string, IRagDbConnection> _connectionDict;
        private IRagDbConnection GetOrCreateConnection(string connectionString)
        {
            // Creates and opens a connection only on a cache miss. If the constructor throws,
            // nothing is added, and the next call tries again.
            if (!_connectionDict.TryGetValue(connectionString, out IRagDbConnection connection))
            {
                connection = new RagNexusDbConnection(connectionString);
                _connectionDict.Add(connectionString, connection);
            }

            return connection;
        }

        private IRagDbConnection CreateConnection(string connectionString)
        {
            // Reuses a cached connection when one exists, but never adds the one it creates.
            // Repeated calls with an uncached string each open a new connection.
            if (!_connectionDict.TryGetValue(connectionString, out IRagDbConnection connection))
            {
                connection = new RagNexusDbConnection(connectionString);
            }

            return connection;
        }

        public bool ReconnectAll()
        {
            // Stops at the first connection whose Reconnect throws and returns false, so
            // connections later in the dictionary are not reconnected on that call.
            foreach (var connection in _connectionDict.Values)
            {
                try
                {
                    connection.Reconnect();
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }

        #endregion IRagConDataAccess implementation



        #region IDisposable implementation

        private bool _disposedValue = false;
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Each Dispose is wrapped on its own so that one throwing connection, for
                    // example one created on another thread, does not stop the rest. The
                    // dictionary is then cleared, even for connections that failed to dispose.
                    foreach (var connection in _connectionDict.Values)
                    {
                        try
                        {
                            connection.Dispose();
                        }
                        catch { }
                    }

                    _connectionDict.Clear();
                }

                _disposedValue = true;
            }
        }
        /// <summary>
        /// Like the other finalizers here, this only sets the flag. Connections are not touched.
        /// </summary>
        ~RagNexusDbConnectionList()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable implementation

        public IRagDbConnection GetConnection(string connectionString)
        {
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                throw new ArgumentException("connectionString can not be empty");
            }

            // The validated string goes straight to the cache without any parsing.
            return GetOrCreateConnection(connectionString);
        }

        public IRagDbConnection GetNewConnection(string connectionString)
        {
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                throw new ArgumentException("connectionString can not be empty");
            }

            // Same validation as GetConnection, but the result is not cached if it is new.
            return CreateConnection(connectionString);
        }
    }
}
