/*
 * Keeps a copy of the MailItemImportInfo rows in a table of the MemoryShared database and answers
 * lookups from that copy. A load creates the table with an index on MailItemAutoRel, reads every
 * row from the RagShared database into MailImportInfo objects, and writes them back in parallel
 * chunks. Each chunk uses its own connection and a single prepared insert. Init and RefreshCache
 * in the base class decide whether the live table or a staging table gets filled. Add and the two
 * queries initialize the cache on first use and then work directly on the live table.
 */
using System.Data;
using System.Diagnostics;
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Api.Helpers;
using Valrarix.Api.Interfaces;
using Valrarix.Api.Models.Mails;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.Components.DataAccess;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using NLog;

namespace Valrarix.Api.Caches
{
    internal class MailImportInfoCache : MemoryTableBaseCache<MailImportInfo>,
        IMailImportInfoCacheAdmin
    {
        /// <summary>
        /// Started when a table is created and stopped once its rows are written, so it times a
        /// whole load. It is an instance field, so every load this cache runs uses the same
        /// stopwatch.
        /// </summary>
        private readonly Stopwatch _stopwatch = new();
        private const string MailImportInfoCacheTableName = "MailImportInfoCache";
        /// <summary>
        /// Read once per process. When true, each load first runs an extra COUNT query so the log
        /// gets the row count before reading; otherwise -1 is logged in its place.
        /// </summary>
        private static readonly bool AdvancedCacheLogging = AppSettingsReader.GetBoolValue("Caches:AdvancedLogging");

        public override void InitializeCacheTable(string tableName, bool withSearchIndices)
        {
            _stopwatch.Start();
            using var dataAccess = DI.Resolve<IRagDataAccess>();
            // Table creation and all cached data live behind the MemoryShared alias, while the
            // source rows are read through RagShared.
            using var connection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);
            // Dropping first lets this method run on a table that already exists, such as a
            // staging table left behind when an earlier refresh failed before its final drop.
            var command = $"DROP TABLE IF EXISTS {tableName}";
            connection.ExecuteNonQuery(command);
            // The columns and their order must match the SELECT in
            // CreateDbCommandAllMailImportInfos and both INSERT statements, because RefreshCache
            // copies the staging table with SELECT *. The index serves the lookup by
            // MailItemAutoRel and is created whatever withSearchIndices says. Its name includes
            // the table name, so the live and staging tables get distinct indexes.
            command = $@"CREATE TABLE {tableName}
                              (AutoRel GUID NOT NULL PRIMARY KEY, 
                              MailItemAutoRel GUID,
                              CreateDate DATETIME,
                              CreateUser VARCHAR(5),
                              RagProduct INT,
                              HistoriePlusAutoRel GUID);
                            CREATE INDEX IX_{tableName}_MailItemAutoRel
                            ON {tableName} (MailItemAutoRel)";
            connection.ExecuteNonQuery(command);
        }

        public override void ClearCacheTable()
        {
            using var dataAccess = DI.Resolve<IRagDataAccess>();
            using var connection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);
            // Removes the rows but keeps the table and its index, which the base class relies on
            // when it re-initializes an existing cache.
            connection.ExecuteNonQuery($"Delete from {MailImportInfoCacheTableName}");
        }

        public override void LoadDataFromDb(string targetTableName)
        {
            LoadAllMailImportInfos(targetTableName);
        }

        /// <summary>
        /// Reads every row from the RagShared database, then writes them into the target table,
        /// which can be the staging table during a refresh.
        /// </summary>
        private void LoadAllMailImportInfos(string targetTableName)
        {
            using var dataAccess = DI.Resolve<IRagDataAccess>();
            var mailImportInfos = GetAllMailImportInfos();
            WriteEntriesToCache(mailImportInfos, targetTableName);

            // Stopping here ends the timing begun in InitializeCacheTable, so the logged
            // milliseconds cover table creation, the database read and the parallel insert
            // together.
            _stopwatch.Stop();
            CacheLoggingHelper.LogElapsedTimeCacheInit(MailImportInfoCacheTableName, _stopwatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// Runs the full read with no filter and maps it in memory, so the whole source table is
        /// held in one DataTable and one list before any writing begins.
        /// </summary>
        private static List<MailImportInfo> GetAllMailImportInfos()
        {
            var mailImportInfos = new List<MailImportInfo>();

            using (var dataAccess = DI.Resolve<IRagDataAccess>())
            using (var connection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.RagShared))
            using (var command = CreateDbCommandAllMailImportInfos(connection))
            {
                // The long-running timeout from settings is applied because this query reads every
                // row of the source table.
                command.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");
                IDbTransaction? transaction = null;
                try
                {
                    var rowCount = AdvancedCacheLogging ? GetRowCountAllMailItemImportInfos(connection) : -1;
                    CacheLoggingHelper.LogCacheInit(MailImportInfoCacheTableName, rowCount);

                    using var table = connection.LoadDataTable(command, transaction);
                    transaction?.Commit();

                    // After the read, rowCount is replaced with the number of rows actually
                    // loaded, and that number is what the progress messages report.
                    rowCount = table.Rows.Count;
                    CacheLoggingHelper.LogCacheDbProgress(MailImportInfoCacheTableName, rowCount);

                    mailImportInfos.AddRange(DataTableService.MapDataTableToMailImportInfos(table));
                    CacheLoggingHelper.LogCacheDbRowsToModelProgress(MailImportInfoCacheTableName, rowCount);
                }
                catch (Exception exception)
                {
                    // Errors are logged and rethrown, so a failed read aborts the load and reaches
                    // whoever called Init or RefreshCache.
                    DI.Resolve<ILogger>().Error(exception);
                    transaction?.Rollback();
                    throw;
                }
            }

            return mailImportInfos;
        }

        /// <summary>
        /// Counts the rows of the source table. The result is used only for the log message before
        /// the load.
        /// </summary>
        private static long GetRowCountAllMailItemImportInfos(IRagDbConnection connection)
        {
            using var command = connection.CreateCommand("SELECT COUNT(*) FROM MailItemImportInfo;");
            command.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");
            try
            {
                return connection.ExecuteScalar(command);
            }
            catch (Exception exception)
            {
                DI.Resolve<ILogger>().Error(exception, $"Error getting row count of {MailImportInfoCacheTableName} entries.");
                throw;
            }
        }

        private static IDbCommand CreateDbCommandAllMailImportInfos(IRagDbConnection connection)
        {
            return connection.CreateCommand(
                $@"SELECT AutoRel, MailItemAutoRel, CreateDate, CreateUser, RagProduct, HistoriePlusAutoRel
                   FROM MailItemImportInfo");
        }

        /// <summary>
        /// Splits the entries into arrays of 250 and inserts them concurrently; for example, 1,001
        /// entries give five chunks, the last holding one entry. Each chunk opens its own
        /// connection because the lambda runs on several threads, and the insertion order across
        /// chunks is not fixed. A failure in any chunk surfaces as an AggregateException from
        /// Parallel.ForEach, by which time rows from other chunks may already be written.
        /// </summary>
        private static void WriteEntriesToCache(IEnumerable<MailImportInfo> entries, string targetTableName)
        {
            Parallel.ForEach(
                entries.Chunk(250), mailImportInfos =>
                {
                    using var dataAccess = DI.Resolve<IRagDataAccess>();
                    using var connection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);
                    InsertMailImportInfosChunkToTable(targetTableName, connection, mailImportInfos);
                });
        }

        /// <summary>
        /// Builds the insert once per chunk with empty parameter values and prepares it. For each
        /// entry it then overwrites the values and executes, so one command serves the whole chunk.
        /// </summary>
        private static void InsertMailImportInfosChunkToTable(string targetTableName, IRagDbConnection connection, IEnumerable<MailImportInfo> mailImportInfos, IDbTransaction? transaction = null)
        {
            var requestParams = new[]
            {
                new RagRequestParam("AutoRel", DbType.Guid, null),
                new RagRequestParam("MailItemAutoRel", DbType.Guid, null),
                new RagRequestParam("CreateDate", DbType.DateTime, null),
                new RagRequestParam("CreateUser", DbType.String, null),
                new RagRequestParam("RagProduct", DbType.Int32, null),
                new RagRequestParam("HistoriePlusAutoRel", DbType.Guid, null)
            };

            using var command = connection.CreateParametrizedCommand(
                $@"INSERT INTO {targetTableName} (AutoRel, MailItemAutoRel, CreateDate, CreateUser, RagProduct, HistoriePlusAutoRel)
                       Values(:AutoRel, :MailItemAutoRel, :CreateDate, :CreateUser, :RagProduct, :HistoriePlusAutoRel)", requestParams, out var parameterList);
            command.Prepare();
            try
            {
                foreach (var item in mailImportInfos)
                {
                    FillParameterList(parameterList, item);
                    connection.ExecuteNonQuery(command, transaction);
                }
            }
            catch (Exception exception)
            {
                // Logs and rethrows, so one failing row stops the rest of its chunk while rows
                // already inserted stay in the table.
                DI.Resolve<ILogger>().Log(LogLevel.Error, exception);
                throw;
            }
        }
        /// <summary>
        /// The keys must be the names given in requestParams. Each call replaces all six values, so
        /// nothing carries over from the previous entry.
        /// </summary>
        private static void FillParameterList(IRagCommandParameterList parameterList, MailImportInfo item)
        {
            parameterList["AutoRel"].Value = item.AutoRel;
            parameterList["MailItemAutoRel"].Value = item.MailItemAutoRel;
            parameterList["CreateDate"].Value = item.CreateDate;
            parameterList["CreateUser"].Value = item.CreateUser;
            parameterList["RagProduct"].Value = item.RagProduct;
            parameterList["HistoriePlusAutoRel"].Value = item.HistoriePlusAutoRel;
        }

        /// <summary>
        /// Writes straight into the live table rather than a staging table. The base Init(entries)
        /// calls this after creating or clearing that table, while it holds the write lock.
        /// </summary>
        public override void LoadDataFromList(IEnumerable<MailImportInfo> entries)
        {
            WriteEntriesToCache(entries, MailImportInfoCacheTableName);
        }

        public override string GetCacheTableName()
        {
            return MailImportInfoCacheTableName;
        }

        /// <summary>
        /// Returns the HistoriePlusAutoRel of every cached row, with duplicates kept and in no set
        /// order; an empty table yields an empty list.
        /// </summary>
        public List<Guid> GetHistoriePlusAutoRelsForImportedMails()
        {
            var ids = new List<Guid>(); 

            // The first call triggers a full load from the database through the base Init, which
            // takes the write lock.
            if (!IsInitialized)
            {
                Init();
            }

            using var dataAccess = DI.Resolve<IRagDataAccess>();
            using var connection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);
            var command = connection.CreateCommand(
                $@"SELECT HistoriePlusAutoRel 
                      FROM {MailImportInfoCacheTableName};");

            IDbTransaction? transaction = null;
            try
            {
                using var table = connection.LoadDataTable(command, transaction);
                transaction?.Commit();

                foreach (DataRow row in table.Rows)
                {
                    ids.Add(row.Field<Guid>("HistoriePlusAutoRel"));
                }
            }
            catch (Exception exception)
            {
                DI.Resolve<ILogger>().Error(exception);
                transaction?.Rollback();
                throw;
            }

            return ids;
        }

        /// <summary>
        /// Inserts one row into the live table only. Each row gets a fresh AutoRel from
        /// Guid.NewGuid, so adding the same mail and history pair twice stores two rows.
        /// autoRelMailItem may be null, which stores a null MailItemAutoRel that the lookup by mail
        /// item cannot match.
        /// </summary>
        public void Add(User user, Guid? autoRelMailItem, Guid autoRelHistoriePlus, RagProduct ragProduct, DateTime dateTimeNow)
        {
            if (!IsInitialized)
            {
                Init();
            }

            using var dataAccess = DI.Resolve<IRagDataAccess>();
            using var connection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);

            var requestParams = new[]
            {
                new RagRequestParam("AutoRel", DbType.Guid, Guid.NewGuid()),
                new RagRequestParam("MailItemAutoRel", DbType.Guid, autoRelMailItem),
                new RagRequestParam("CreateDate", DbType.DateTime, dateTimeNow),
                new RagRequestParam("CreateUser", DbType.String, user.Username),
                new RagRequestParam("RagProduct", DbType.Int32, ragProduct),
                new RagRequestParam("HistoriePlusAutoRel", DbType.Guid, autoRelHistoriePlus)
            };

            var command = connection.CreateParametrizedCommand(
                $@"INSERT INTO {MailImportInfoCacheTableName} (AutoRel, MailItemAutoRel, CreateDate, CreateUser, RagProduct, HistoriePlusAutoRel)
                       Values(:AutoRel, :MailItemAutoRel, :CreateDate, :CreateUser, :RagProduct, :HistoriePlusAutoRel)", requestParams);
            // The command is built before the lock, so the write lock is held only for the insert
            // itself. This keeps the insert from overlapping Init or the table swap in
            // RefreshCache, which take the same lock.
            CacheLock.EnterWriteLock();
            IDbTransaction? transaction = null;
            try
            {
                connection.ExecuteNonQuery(command);
                transaction?.Commit();
            }
            catch (Exception exception)
            {
                DI.Resolve<ILogger>().Error(exception);
                transaction?.Rollback();
                throw;
            }
            finally
            {
                CacheLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns the HistoriePlusAutoRel values recorded for one mail item, found through the
        /// MailItemAutoRel index.
        /// </summary>
        public List<Guid> GetHistoriePlusEntriesForMailItemAutoRel(Guid? autoRel)
        {
            var ids = new List<Guid>();
            // A null id returns an empty list at once, without initializing the cache or opening a
            // connection.
            if (!autoRel.HasValue)
            {
                return ids;
            }

            if (!IsInitialized)
            {
                Init();
            }

            using var dataAccess = DI.Resolve<IRagDataAccess>();
            using var connection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);

            var requestParams = new[]
            {
                new RagRequestParam("MailItemAutoRel", DbType.Guid, autoRel)
            };

            var command = connection.CreateParametrizedCommand(
                $@"SELECT HistoriePlusAutoRel 
                      FROM {MailImportInfoCacheTableName}
                      WHERE MailItemAutoRel = :MailItemAutoRel;", requestParams);

            IDbTransaction? transaction = null;
            // BeginRead and EndRead bracket only the query and the reading of rows. EndRead runs
            // in finally, so it is matched even when the query throws.
            BeginRead();
            try
            {
                using var table = connection.LoadDataTable(command, transaction);
                transaction?.Commit();

                foreach (DataRow row in table.Rows)
                {
                    ids.Add(row.Field<Guid>("HistoriePlusAutoRel"));
                }
            }
            catch (Exception exception)
            {
                DI.Resolve<ILogger>().Error(exception);
                transaction?.Rollback();
                throw;
            }
            finally
            {
                EndRead();
            }

            return ids;
        }
    }
}
