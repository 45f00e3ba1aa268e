/*
 * Supplies the shared load, clear and refresh logic for caches whose data sits in a table of the
 * MemoryShared database; derived classes supply table creation, clearing, loading and the table
 * name. Init creates the table on first use or empties it on later calls, then fills it from the
 * database or from a given list, all under the write lock. RefreshCache instead fills a staging
 * table outside the write lock and then replaces the live rows in one command. The live table
 * therefore stays readable during the slow load.
 */
using System.Data;
using Valrarix.Api.Interfaces;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using NLog;

namespace Valrarix.Api.Caches
{
    internal abstract class MemoryTableBaseCache<T> : BaseCache<T>,
        IMemoryTableCacheAdmin<T>
    {
        public abstract void InitializeCacheTable(string tableName, bool withSearchIndices);
        public abstract void ClearCacheTable();
        public abstract void LoadDataFromDb(string targetTableName);
        public abstract void LoadDataFromList(IEnumerable<T> entries);
        public abstract string GetCacheTableName();

        /// <summary>
        /// On the first call the table is created with search indices; later calls keep the table
        /// and only delete its rows.
        /// </summary>
        private void InitOrClearCacheTable()
        {
            if (!Initialized)
            {
                InitializeCacheTable(CacheTableName, true);
                Initialized = true;
            }
            else
            {
                ClearCacheTable();
            }
        }

        public string CacheTableName => GetCacheTableName();

        public override void Init()
        {
            CacheLock.EnterWriteLock();
            try
            {
                InitOrClearCacheTable();
                LoadDataFromDb(CacheTableName);
            }
            finally
            {
                CacheLock.ExitWriteLock();
            }
            // Logging happens after the lock is released, so it is not part of the exclusive
            // section.
            LogInit();
        }

        public override void Init(IEnumerable<T> entries)
        {
            CacheLock.EnterWriteLock();
            try
            {
                InitOrClearCacheTable();
                LoadDataFromList(entries);
            }
            finally
            {
                CacheLock.ExitWriteLock();
            }
            LogInit();
        }

        /// <summary>
        /// Returns 0 without touching the database while the cache is not initialized. Otherwise it
        /// counts the rows of the live table between BeginRead and EndRead.
        /// </summary>
        protected override long GetItemCount()
        {
            if (IsInitialized)
            {
                using var dataAccess = DI.Resolve<IRagDataAccess>();
                using var connection = dataAccess.GetNexusDbConnection(RagProduct.Nexus, RagDbAliasType.MemoryShared);
                using var command = connection.CreateCommand($"Select count(*) from {CacheTableName}");
                IDbTransaction? transaction = null;
                BeginRead();
                try
                {
                    var itemCount = connection.ExecuteScalar(command, transaction);
                    transaction?.Commit();
                    return itemCount;
                }
                catch
                {
                    transaction?.Rollback();
                    throw;
                }
                finally
                {
                    EndRead();
                }
            }
            return 0;
        }

        public override void RefreshCache()
        {
            // RefreshLock keeps two refreshes from creating, filling and dropping the same staging
            // table at the same time.
            lock (RefreshLock)
            {
                // A cache that was never initialized gets a full Init instead, and this path
                // returns before LogRefresh.
                if (!IsInitialized)
                {
                    Init();
                    return;
                }
                else
                {
                    // For the mail import cache this gives MailImportInfoCacheRefreshCaches.
                    var stagingTableName = CacheTableName + "RefreshCaches";
                    try
                    {
                        // The staging table is created and filled without the write lock, so
                        // readers of the live table are not blocked during the database read.
                        InitializeCacheTable(stagingTableName, false);
                        LoadDataFromDb(stagingTableName);
                        using var dataAccess = DI.Resolve<IRagDataAccess>();
                        using var connection = dataAccess.GetNexusDbConnection(RagProduct.Nexus, RagDbAliasType.MemoryShared);
                        // Delete, copy and drop run as one command. INSERT ... SELECT * needs the
                        // staging table to have the same columns in the same order as the live
                        // table, which holds because both are built by InitializeCacheTable.
                        var command = connection.CreateCommand($"Delete from {CacheTableName}; Insert into {CacheTableName} select * from {stagingTableName}; Drop table {stagingTableName}");
                        CacheLock.EnterWriteLock();
                        try
                        {
                            connection.ExecuteNonQuery(command);
                        }
                        finally
                        {
                            CacheLock.ExitWriteLock();
                        }
                    }
                    catch (Exception exception)
                    {
                        // Failures are logged and not rethrown, so LogRefresh still runs. If the
                        // staging load fails, the live table keeps its previous rows.
                        DI.Resolve<ILogger>().Error(exception, $"Error in {GetType().Name}.{nameof(RefreshCache)}: ");
                    }
                }
                LogRefresh();
            }
        }
    }
}
