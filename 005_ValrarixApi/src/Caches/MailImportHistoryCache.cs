/*
 * Keeps a copy of the MailImportHistory table, which holds a user id and a last-checked mail date
 * per row, in a table reached through the MemoryShared connection, and serves per-user reads and
 * writes against that copy. The base class drives setup through the overrides:
 * InitializeCacheTable recreates the table, and LoadDataFromDb reads every source row over the
 * RagShared connection and inserts them in parallel chunks. Per-user reads are bracketed by
 * BeginRead/EndRead, and writes hold CacheLock's write lock. Every operation resolves its own
 * IRagDataAccess and opens its own connection.
 */
using Valrarix.Api.Interfaces;
using Valrarix.Api.Models.Mails;
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.Components.DataAccess;
using NLog;
using Valrarix.DataTransfer;
using System.Data;
using Valrarix.Components.DependencyInjection;
using Valrarix.Api.Helpers;

namespace Valrarix.Api.Caches;

internal class MailImportHistoryCache : MemoryTableBaseCache<MailImportHistory>, IMailImportHistoryCacheAdmin, IMailImportHistoryCache
{
    /// <summary>
    /// The per-user methods hard-code this table name in their SQL, and ClearCacheTable,
    /// LoadDataFromList and GetCacheTableName use it too; InitializeCacheTable and LoadDataFromDb
    /// instead use whatever table name the caller passes in.
    /// </summary>
    private const string MailImportHistoryCacheTableName = "MailImportHistoryCache";

    //*******************************************************
    // Init

    public override void InitializeCacheTable(string tableName, bool withSearchIndices)
    {
        using (var rag = DI.Resolve<IRagDataAccess>())
        using (var connection = rag.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared))
        {
            // Dropping first makes initialization repeatable, because a second call replaces the
            // table and its rows instead of failing on CREATE.
            var sql = $"DROP TABLE IF EXISTS {tableName}";
            connection.ExecuteNonQuery(sql);

            // The columns match the SELECT on the source table. No key is declared, so the table
            // itself accepts a second row for the same UserId.
            sql = $"CREATE TABLE {tableName}\r\n                              (UserId GUID NOT NULL, \r\n                              LastCheckedMailDate DATETIME);";
            connection.ExecuteNonQuery(sql);
        }
    }

    public override void ClearCacheTable()
    {
        using (var rag = DI.Resolve<IRagDataAccess>())
        using (var connection = rag.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared))
        {
            // This removes the rows but keeps the table, and it always targets the constant name.
            connection.ExecuteNonQuery("Delete from " + MailImportHistoryCacheTableName);
        }
    }

    public override void LoadDataFromDb(string targetTableName)
    {
        LoadAllMailImportHistoryEntries(targetTableName);
    }

    private static void LoadAllMailImportHistoryEntries(string targetTableName)
    {
        using (DI.Resolve<IRagDataAccess>())
        {
            // The whole source table is read into memory as a list before any row is written to
            // the cache.
            WriteEntriesToCache(GetAllMailImportHistoryEntries(), targetTableName);
        }
    }

    private static List<MailImportHistory> GetAllMailImportHistoryEntries()
    {
        var historyEntries = new List<MailImportHistory>();
        using (var rag = DI.Resolve<IRagDataAccess>())
        using (var connection = rag.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.RagShared))
        {
            IDbCommand cmd = CreateDbCommandAllMailImportHistoryEntries(connection);
            // The configured value goes straight into CommandTimeout, so it is read in that
            // property's unit.
            cmd.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");
            IDbTransaction? transaction = null;
            try
            {
                using (DataTable table = connection.LoadDataTable(cmd, transaction))
                {
                    transaction?.Commit();
                    historyEntries.AddRange(DataTableService.MapDataTableToMailImportHistory(table));
                }
            }
            catch (Exception ex)
            {
                DI.Resolve<ILogger>().Error(ex);
                transaction?.Rollback();
                // After logging, the exception is rethrown, so the caller never receives a partial
                // list.
                throw;
            }
            return historyEntries;
        }
    }

    private static IDbCommand CreateDbCommandAllMailImportHistoryEntries(IRagDbConnection connection)
    {
        // This reads the persistent table, not the cache table.
        var query = @"SELECT UserId, LastCheckedMailDate
                  FROM MailImportHistory";
        return connection.CreateCommand(query);
    }

    private static void WriteEntriesToCache(IEnumerable<MailImportHistory> entries, string targetTableName)
    {
        // Chunk(250) splits 1,000 entries into 4 chunks and 1,001 entries into 5, the last one
        // holding a single entry. Each chunk runs on its own connection in parallel, so the
        // insertion order across chunks is not fixed. An empty sequence yields no chunks and opens
        // no connection. A failure in any chunk surfaces from Parallel.ForEach as an
        // AggregateException.
        System.Threading.Tasks.Parallel.ForEach(entries.Chunk(250), mailImportHistoryEntries =>
        {
            using (var rag = DI.Resolve<IRagDataAccess>())
            using (var connection = rag.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared))
            {
                InsertMailImportHistoryEntriesChunkToTable(targetTableName, connection, mailImportHistoryEntries);
            }
        });
    }

    private static void InsertMailImportHistoryEntriesChunkToTable(string targetTableName, IRagDbConnection connection, IEnumerable<MailImportHistory> mailImportHistoryEntries, IDbTransaction? transaction = null)
    {
        // The parameters start with null values and are filled in per row by FillParameterList.
        var queryParms = new[]
        {
            new RagRequestParam ("UserId", DbType.Guid, null),
            new RagRequestParam ("LastCheckedMailDate", DbType.DateTime, null)
        };

        var sql = @$"INSERT INTO {targetTableName} (UserId, LastCheckedMailDate)
                       Values(:UserId, :LastCheckedMailDate)";

        // parameterList gives access to the parameters bound into cmd, so one prepared command is
        // reused for every row of the chunk, with only the values swapped before each execution.
        using var cmd = connection.CreateParametrizedCommand(sql, queryParms, out var parameterList);
        cmd.Prepare();

            try
            {
                foreach (var item in mailImportHistoryEntries)
                {
                    FillParameterList(parameterList, item);
                    // Each row is inserted with its own execution. The first exception ends this
                    // chunk's loop and is logged and rethrown.
                    connection.ExecuteNonQuery(cmd, transaction);
                }
            }
            catch (Exception ex)
            {
                DI.Resolve<ILogger>().Log(LogLevel.Error, ex);
                throw;
            }
    }

    private static void FillParameterList(IRagCommandParameterList parameterList, MailImportHistory item)
    {
        parameterList["UserId"].Value = item.UserId;
        parameterList["LastCheckedMailDate"].Value = item.LastCheckedMailDate;
    }

    public override void LoadDataFromList(IEnumerable<MailImportHistory> entries)
    {
        // Unlike LoadDataFromDb, this always writes into the constant-named cache table.
        WriteEntriesToCache(entries, MailImportHistoryCacheTableName);
    }

    public override string GetCacheTableName()
    {
        return MailImportHistoryCacheTableName;
    }
    
    //*******************************************************

    public DateTime? GetLastCheckedMailDate(User user)
    {
        // The method returns null both when the user has no row and when the stored date is null;
        // callers cannot tell these two cases apart.
        using (var rag = DI.Resolve<IRagDataAccess>())
        using (var connection = rag.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared))
        {
            var queryParms = new[]
            {
                new RagRequestParam ("UserId", DbType.Guid, user.Id)
            };

            var sql = $@"SELECT LastCheckedMailDate 
                       FROM MailImportHistoryCache
                       WHERE UserId = :UserId;";

            using (var cmd = connection.CreateParametrizedCommand(sql, queryParms))
            {
                IDbTransaction? transaction = null;
                // BeginRead is called before the try, and the matching EndRead in finally runs on
                // both the return and the throw paths.
                BeginRead();
                try
                {
                    DataTable table = connection.LoadDataTable(cmd, transaction);
                    transaction?.Commit();

                    // If several rows share the UserId, only the first row returned is used.
                    if (table.Rows.Count > 0)
                    {
                        return table.Rows[0].Field<DateTime?>("LastCheckedMailDate");
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    DI.Resolve<ILogger>().Error(ex, "Error getting LastCheckedMailDate for user from cache.");
                    transaction?.Rollback();

                    throw;
                }
                finally
                {
                    EndRead();
                }
            }
        }
    }

    public void CreateMailImportHistoryEntryForUser(User user, DateTime? lastCheckedMailDate)
    {
        // When the cache is not yet initialized, the method calls Init and returns without running
        // the INSERT below.
        if (!IsInitialized)
        {
            Init();

            return;
        }

        using (var rag = DI.Resolve<IRagDataAccess>())
        {
            var connection = rag.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);
            var queryParms = new[]
            {
                new RagRequestParam ("UserId", DbType.Guid, user.Id),
                new RagRequestParam ("LastCheckedMailDate", DbType.DateTime, lastCheckedMailDate)
            };

            var sql = $@"INSERT INTO MailImportHistoryCache (UserId, LastCheckedMailDate)
                       VALUES (:UserId, :LastCheckedMailDate);";

            var cmd = connection.CreateParametrizedCommand(sql, queryParms);
            IDbTransaction? transaction = null;
            // Only the execution runs under the write lock; the command and its parameters are
            // built before the lock is taken.
            CacheLock.EnterWriteLock();
            try
            {
                connection.ExecuteNonQuery(cmd);
                transaction?.Commit();
                return;
            }
            catch (Exception ex)
            {
                DI.Resolve<ILogger>().Error(ex, $"Error in {GetType().Name}.{nameof(CreateMailImportHistoryEntryForUser)}: ");
                transaction?.Rollback();

                throw;
            }
            finally
            {
                CacheLock.ExitWriteLock();
            }
        }
    }

    public void UpdateLastCheckedMailDateForUser(User user, DateTime? lastCheckedMailDate)
    {
        // Unlike CreateMailImportHistoryEntryForUser, this method goes on to run the UPDATE after
        // calling Init.
        if (!IsInitialized)
        {
            Init();
        }

        using (var rag = DI.Resolve<IRagDataAccess>())
        {
            var connection = rag.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);
            var queryParms = new[]
            {
                new RagRequestParam ("UserId", DbType.Guid, user.Id),
                new RagRequestParam ("LastCheckedMailDate", DbType.DateTime, lastCheckedMailDate)
            };

            // The UPDATE changes every row with this UserId. If none exist, zero rows change, no
            // row is added and no error is raised, so a user needs an existing row for the new
            // date to be stored.
            var sql = $@"UPDATE MailImportHistoryCache
                       SET LastCheckedMailDate = :LastCheckedMailDate
                       WHERE UserId = :UserId";

            var cmd = connection.CreateParametrizedCommand(sql, queryParms);
            IDbTransaction? transaction = null;
            CacheLock.EnterWriteLock();
            try
            {
                connection.ExecuteNonQuery(cmd);
                transaction?.Commit();
                return;
            }
            catch (Exception ex)
            {
                DI.Resolve<ILogger>().Error(ex, $"Error in {GetType().Name}.{nameof(UpdateLastCheckedMailDateForUser)}: ");
                transaction?.Rollback();

                throw;
            }
            finally
            {
                CacheLock.ExitWriteLock();
            }
        }
    }
}
