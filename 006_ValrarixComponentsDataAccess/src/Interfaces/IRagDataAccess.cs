/*
 * Declares the contracts of the data access layer. An alias resolver maps a product context and a
 * database alias kind to a string. A data access entry point hands out IRagDbConnection objects,
 * either for a server, port and database name or for a context and alias. The connection contract
 * covers commands, transactions and queries. The two internal interfaces, one resolving a
 * connection string per alias and one holding connections by server or connection string, stay
 * hidden outside this assembly. All members are declarations only, so behaviour comes from the
 * implementing classes.
 */
using System;
using Valrarix.Components.GlobalTypes;

namespace Valrarix.Components.DataAccess.Interfaces
{
    public class RagDataAccessConstants
    {
        /// <summary>
        /// Public const, so its value is copied into callers at compile time; changing it needs
        /// those callers rebuilt.
        /// </summary>
        public const int LongRunningCommandTimeout = 60000;
    }

    public interface IRagAliasResolver
    {
        /// <summary>
        /// The two overloads take the context either as the RagProduct enum or as a string, so
        /// implementations must keep both paths consistent.
        /// </summary>
        string ResolveAlias(RagProduct context, RagDbAliasType dbAliasType);

        string ResolveAlias(string context, RagDbAliasType dbAliasType);

        bool IsSameDatabase(RagProduct context1, RagDbAliasType dbAliasType1, RagProduct context2,
            RagDbAliasType dbAliasType2);

        bool ContextExists(RagProduct context);
    }

    internal interface IRagAliasResolverContext
    {
        string ResolveConnectionString(RagDbAliasType dbAliasType);
    }

    public interface IRagDataAccess : IDisposable
    {
        IRagDbConnection GetNexusDbConnection(string server, int port, string databaseName);

        /// <summary>
        /// The default AppDb is bound at the call site from the static type used, so a call through
        /// this interface gets AppDb even if an implementation declares another default.
        /// </summary>
        IRagDbConnection GetNexusDbConnection(RagProduct context, RagDbAliasType aliasType = RagDbAliasType.AppDb);

        IRagDbConnection GetNexusDbConnection(string context, RagDbAliasType aliasType);

        bool IsSameDatabase(RagProduct context1, RagDbAliasType dbAliasType1, RagProduct context2,
            RagDbAliasType dbAliasType2);

        bool ContextExists(RagProduct context);

        bool ReconnectAll();
    }

    public interface IRagDbConnection : IDisposable
    {
        string ConnectionString { get; }
        int ConnectionTimeout { get; }
        string Database { get; }
        System.Data.ConnectionState State { get; }

        System.Data.IDbTransaction BeginTransaction();

        System.Data.IDbTransaction BeginTransaction(System.Data.IsolationLevel il);

        System.Data.IDbCommand CreateCommand();

        System.Data.IDbCommand CreateCommand(string sqlCommand);

        /// <summary>
        /// With params, callers may pass no parameters at all, and then an empty array is passed
        /// rather than null.
        /// </summary>
        System.Data.IDbCommand CreateParametrizedCommand(string sqlCommand, params RagRequestParam[] requestedParams);

        System.Data.IDbCommand CreateParametrizedCommand(string sqlCommand, RagRequestParam[] requestedParams,
            out IRagCommandParameterList generatedParameterList);

        void Reconnect();

        void Open();

        void Close();

        int ExecuteNonQuery(string sqlCommand);

        int ExecuteNonQuery(string sqlCommand, System.Data.IDbTransaction transaction);

        int ExecuteNonQuery(System.Data.IDbCommand command);

        int ExecuteNonQuery(System.Data.IDbCommand command, System.Data.IDbTransaction transaction);

        int ExecuteNonQuery(string sqlCommand, RagRequestParam[] commandParams);

        int ExecuteNonQuery(string sqlCommand, RagRequestParam[] commandParams, System.Data.IDbTransaction transaction);

        long ExecuteScalar(string sqlCommand);

        long ExecuteScalar(string sqlCommand, System.Data.IDbTransaction transaction);

        long ExecuteScalar(string sqlCommand, RagRequestParam[] commandParams);

        long ExecuteScalar(string sqlCommand, RagRequestParam[] commandParams, System.Data.IDbTransaction transaction);

        long ExecuteScalar(System.Data.IDbCommand command);

        long ExecuteScalar(System.Data.IDbCommand command, System.Data.IDbTransaction transaction);

        System.Data.DataTable LoadDataTable(string sqlCommand);

        System.Data.DataTable LoadDataTable(string sqlCommand, System.Data.IDbTransaction transaction);

        System.Data.DataTable LoadDataTable(string sqlCommand, RagRequestParam[] commandParams);

        System.Data.DataTable LoadDataTable(string sqlCommand, RagRequestParam[] commandParams,
            System.Data.IDbTransaction transaction);

        System.Data.DataTable LoadDataTable(System.Data.IDbCommand command);

        System.Data.DataTable LoadDataTable(System.Data.IDbCommand command, System.Data.IDbTransaction transaction);

        bool TableExists(string tableName);
    }

    internal interface IRagDbConnectionList : IDisposable
    {
        IRagDbConnection GetConnection(string server, int port, string databaseName);

        IRagDbConnection GetConnection(string connectionString);

        IRagDbConnection GetNewConnection(string connectionString);

        bool ReconnectAll();
    }

    /// <summary>
    /// Members have implicit values from 0 up, so AppDb is also default(RagDbAliasType); inserting
    /// a member earlier renumbers those after it.
    /// </summary>
    public enum RagDbAliasType
    {
        AppDb,
        FixData,
        RacSys,
        RagShared,
        Memory,
        MemoryShared,
        Unknown
    }
}
