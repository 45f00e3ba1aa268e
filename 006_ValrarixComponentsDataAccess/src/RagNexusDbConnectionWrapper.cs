/*
 * Adapts one IRagDbConnection instance to the same interface by forwarding every property and
 * method to it unchanged, with no extra checks, caching or error handling. Results, exceptions,
 * out values and connection state all come straight from the wrapped instance, so callers see its
 * behaviour exactly. Dispose is the only member that does not forward.
 */
using System;
using System.Data;
using Valrarix.Components.DataAccess.Interfaces;

namespace Valrarix.Components.DataAccess
{
    /// <summary>
    ///   NexusDbConnection Wrapper Class.
    /// 
    ///   Wrapping the NexusDbConnection Object allows us to 
    ///   typeless programming with SQL databases.  Doing this 
    ///   removes library compatibility issues by wrapping the code
    ///   of database libraries with a generic object.
    ///
    ///   This is based on the Facade design pattern, which basically
    ///   converts the interface for the object we are using to one
    ///   that we can use with our current code without having to 
    ///   create a bunch of static #ifdef .. #else.. statements.
    ///   
    ///   To use SQLServer.. you just need to change the library the 
    ///   wrapper accesses.
    /// </summary>
    internal class RagNexusDbConnectionWrapper : IRagDbConnection
    {
        /// <summary>
        /// Set once by the constructor and never replaced. Nothing checks it for null, so a null
        /// instance surfaces as a NullReferenceException on the first member used, not at
        /// construction.
        /// </summary>
        private readonly IRagDbConnection _ragDbConnection;


        ///  CONSTRUCTOR
        public RagNexusDbConnectionWrapper(IRagDbConnection instance) { _ragDbConnection = instance; }

        #region IDisposable impl

        /// <summary>
        /// Leaves the wrapped connection untouched, so disposing the wrapper neither closes nor
        /// disposes it; its lifetime stays with whoever holds that instance.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        /// <summary>
        /// These properties are read from the wrapped connection on every access, so values such as
        /// State reflect Open, Close or Reconnect calls made at any time rather than a snapshot.
        /// </summary>
        public string ConnectionString => _ragDbConnection.ConnectionString;

        public int ConnectionTimeout => _ragDbConnection.ConnectionTimeout;

        public string Database => _ragDbConnection.Database;

        public ConnectionState State => _ragDbConnection.State;

        public IDbTransaction BeginTransaction() { return _ragDbConnection.BeginTransaction(); }

        public IDbTransaction BeginTransaction(IsolationLevel il) { return _ragDbConnection.BeginTransaction(il); }

        public IDbCommand CreateCommand() { return _ragDbConnection.CreateCommand(); }

        public IDbCommand CreateCommand(string sqlCommand) { return _ragDbConnection.CreateCommand(sqlCommand); }

        /// <summary>
        /// The params array is handed on as one array argument, so the inner call sees exactly the
        /// elements the caller gave, or an empty array when none were given.
        /// </summary>
        public IDbCommand CreateParametrizedCommand(string sqlCommand, params RagRequestParam[] requestedParams)
        {
            return _ragDbConnection.CreateParametrizedCommand(sqlCommand, requestedParams);
        }

        /// <summary>
        /// generatedParameterList is passed by out straight through, so whatever the wrapped call
        /// assigns reaches the caller; if that call throws, the caller gets no value.
        /// </summary>
        public IDbCommand CreateParametrizedCommand(string sqlCommand, RagRequestParam[] requestedParams,
            out IRagCommandParameterList generatedParameterList)
        {
            return _ragDbConnection.CreateParametrizedCommand(sqlCommand, requestedParams, out generatedParameterList);
        }

        /// <summary>
        /// Reconnect, Open and Close act only on the wrapped connection; the wrapper holds no state
        /// of its own to keep in step.
        /// </summary>
        public void Reconnect() { _ragDbConnection.Reconnect(); }

        public void Open() { _ragDbConnection.Open(); }

        public void Close() { _ragDbConnection.Close(); }

        public int ExecuteNonQuery(string sqlCommand) { return _ragDbConnection.ExecuteNonQuery(sqlCommand); }

        /// <summary>
        /// Transaction overloads pass the transaction object as given, without checking which
        /// connection started it.
        /// </summary>
        public int ExecuteNonQuery(string sqlCommand, IDbTransaction transaction)
        {
            return _ragDbConnection.ExecuteNonQuery(sqlCommand, transaction);
        }

        public int ExecuteNonQuery(IDbCommand command) { return _ragDbConnection.ExecuteNonQuery(command); }

        public int ExecuteNonQuery(IDbCommand command, IDbTransaction transaction)
        {
            return _ragDbConnection.ExecuteNonQuery(command, transaction);
        }

        public int ExecuteNonQuery(string sqlCommand, RagRequestParam[] commandParams)
        {
            return _ragDbConnection.ExecuteNonQuery(sqlCommand, commandParams);
        }

        public int ExecuteNonQuery(string sqlCommand, RagRequestParam[] commandParams, IDbTransaction transaction)
        {
            return _ragDbConnection.ExecuteNonQuery(sqlCommand, commandParams, transaction);
        }

        /// <summary>
        /// ExecuteScalar keeps the long return type of the interface; any conversion of the query
        /// result to long happens in the wrapped implementation.
        /// </summary>
        public long ExecuteScalar(string sqlCommand) { return _ragDbConnection.ExecuteScalar(sqlCommand); }

        public long ExecuteScalar(string sqlCommand, IDbTransaction transaction)
        {
            return _ragDbConnection.ExecuteScalar(sqlCommand, transaction);
        }

        public long ExecuteScalar(string sqlCommand, RagRequestParam[] commandParams)
        {
            return _ragDbConnection.ExecuteScalar(sqlCommand, commandParams);
        }

        public long ExecuteScalar(string sqlCommand, RagRequestParam[] commandParams, IDbTransaction transaction)
        {
            return _ragDbConnection.ExecuteScalar(sqlCommand, commandParams, transaction);
        }

        public long ExecuteScalar(IDbCommand command) { return _ragDbConnection.ExecuteScalar(command); }

        public long ExecuteScalar(IDbCommand command, IDbTransaction transaction)
        {
            return _ragDbConnection.ExecuteScalar(command, transaction);
        }

        public DataTable LoadDataTable(string sqlCommand) { return _ragDbConnection.LoadDataTable(sqlCommand); }

        public DataTable LoadDataTable(string sqlCommand, IDbTransaction transaction)
        {
            return _ragDbConnection.LoadDataTable(sqlCommand, transaction);
        }

        public DataTable LoadDataTable(string sqlCommand, RagRequestParam[] commandParams)
        {
            return _ragDbConnection.LoadDataTable(sqlCommand, commandParams);
        }

        public DataTable LoadDataTable(string sqlCommand, RagRequestParam[] commandParams,
            IDbTransaction transaction)
        {
            return _ragDbConnection.LoadDataTable(sqlCommand, commandParams, transaction);
        }

        public DataTable LoadDataTable(IDbCommand command) { return _ragDbConnection.LoadDataTable(command); }

        public DataTable LoadDataTable(IDbCommand command, IDbTransaction transaction)
        {
            return _ragDbConnection.LoadDataTable(command, transaction);
        }

        /// <summary>
        /// TableExists, like the rest, adds no name checks or quoting of its own before forwarding
        /// tableName.
        /// </summary>
        public bool TableExists(string tableName) { return _ragDbConnection.TableExists(tableName); }
    }
}
