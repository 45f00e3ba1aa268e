namespace Valrarix.Api.Caches;

using System.Collections.Concurrent;
using System.Data;
using NLog;
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Api.Aktenfinder.SearchDossierByMail;
using Valrarix.Api.Helpers;
using Valrarix.Api.Types;
using Valrarix.Components.DataAccess;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using Valrarix.DataTransfer.Enums;

internal partial class SearchDossierByMailAddressCache
{
    /// <summary>
    /// Updates the given Dossier's Mail addresses. Always re-writes the complete dossier's mail address list!
    /// Will not do anything if the cache is not yet initialized.
    /// </summary>
    /// <param name="info">Information about the dossier to be updated</param>
    public void UpdateDossier(ChangedDossierInfo info)
    {
        // Before the first full load there is no table to patch; the next full load will pick up
        // the change anyway.
        if (!IsInitialized)
        {
            return;
        }

        // Delete is the only operation handled differently; every other operation re-reads the
        // whole dossier.
        if (info.Operation == CacheUpdateOperation.Delete)
        {
            DeleteSingleDossier(info.DossierId, info.DossierType);
            return;
        }
        
        UpdateSingleDossier(info.DossierId, info.DossierType);
    }

    /// <summary>
    /// Retrieves changed dossiers within a given range of time
    /// </summary>
    /// <param name="from">The start of the time frame</param>
    /// <param name="to">The end of the time frame</param>
    /// <param name="checkLawyerDossiers">Whether lawyer dossiers are supposed to be considered</param>
    /// <param name="checkNotaryDossiers">Whether notary dossiers are supposed to be considered</param>
    /// <param name="checkInsolvencyDossiers">Whether insolvency dossiers are supposed to be considered</param>
    /// <returns>The dossiers changed within the given time frame</returns>
    public IEnumerable<ChangedDossierInfo> GetChangedDossiersWithinTimeFrame(DateTime from, DateTime to, bool checkLawyerDossiers, bool checkNotaryDossiers, bool checkInsolvencyDossiers)
    {
        var changedDossierMailAddresses = new ConcurrentBag<ChangedDossierInfo>();
        
        Parallel.Invoke(
            () =>
            {
                if (checkLawyerDossiers)
                {
                    GatherChangedMailAddressDossier(changedDossierMailAddresses, DossierType.Lawyer, from, to);
                }
            },
            () =>
            {
                if (checkNotaryDossiers)
                {
                    GatherChangedMailAddressDossier(changedDossierMailAddresses, DossierType.Notary, from, to);
                }
            },
            () =>
            {
                if (checkInsolvencyDossiers)
                {
                    GatherChangedMailAddressDossier(changedDossierMailAddresses, DossierType.Insolvency, from, to);
                }
            }
        );
        
        // The same dossier can be reported by several queries and by several product branches; the
        // set collapses these duplicates, which relies on ChangedDossierInfo's equality.
        var hashSet = new HashSet<ChangedDossierInfo>();
        foreach (var info in changedDossierMailAddresses)
        {
            hashSet.Add(info);
        }
        
        return hashSet;
    }
    
    /// <summary>
    /// Updates a dossier by mail address cache table's changed entries using the given list of queries for single dossier changes by time
    /// </summary>
    /// <param name="changedDossierMailAddresses">The cache bag where to write the results to</param>
    /// <param name="type">The dossier type to check for</param>
    /// <param name="from">The start of the time frame</param>
    /// <param name="to">The end of the time frame</param>
    private static void GatherChangedMailAddressDossier(ConcurrentBag<ChangedDossierInfo> changedDossierMailAddresses, DossierType type, DateTime from, DateTime to)
    {
        var queriesList = GetChangeQueriesForDossierTyp(type);
    
        // Each change query runs on its own connection in parallel; results are joined through the
        // concurrent bag.
        Parallel.ForEach(queriesList, query => 
        {
            // Uses the same join hints as the full load so that change queries follow the same
            // plan limits.
            var queryWithJoinHints = "set $SQL$NO_HASH_JOIN = 1; set $SQL$NO_MERGE_JOIN = 1; " + query;
            GetChangedDossiersForSingleQuery(queryWithJoinHints, changedDossierMailAddresses, type, from, to);
        });
    }

    /// <summary>
    /// Filters changed dossiers using a given parametrized query and given time frame
    /// </summary>
    /// <param name="query">The parametrized query to be used, expects typical :FromDate and :ToDate variables</param>
    /// <param name="changedDossierMailAddresses">The cache bag where to write the results to</param>
    /// <param name="type">The type of the dossier to be evaluated</param>
    /// <param name="from">Lower time boundary</param>
    /// <param name="to">Upper time boundary</param>
    private static void GetChangedDossiersForSingleQuery(string query, ConcurrentBag<ChangedDossierInfo> changedDossierMailAddresses, DossierType type, DateTime from, DateTime to)
    {
        using var cDataAccess = DI.Resolve<IRagDataAccess>();
        
        // The connection context comes from the dossier type, so insolvency queries run against
        // the insolvency products.
        using var connection = cDataAccess.GetNexusDbConnection(DossierTypeHelper.ContextForDossierType(type), RagDbAliasType.AppDb);
        using var command = connection.CreateParametrizedCommand(query, new RagRequestParam[]
        {
            new ("FromDate", DbType.DateTime, from),
            new ("ToDate", DbType.DateTime, to)
        });
        command.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");
        IDbTransaction? transaction = null;
        try
        {
            using var addressTable = connection.LoadDataTable(command, transaction);

            // The transaction is always null, so the Commit here and the Rollback below do
            // nothing.
            transaction?.Commit();
            
            foreach (DataRow row in addressTable.Rows)
            {
                // Every hit is reported as Create, which UpdateDossier treats as a full re-read,
                // so dossiers whose addresses were removed are rebuilt too.
                changedDossierMailAddresses.Add(new ChangedDossierInfo(row.Field<Guid>("AutoRel"), type, CacheUpdateOperation.Create));
            }
        }
        catch (Exception ex)
        {
            DI.Resolve<ILogger>().Error(ex);
            transaction?.Rollback();
            throw;
        }
    }
    
    /// <summary>
    /// Selects the SQL statements of interest based on the given dossier type
    /// </summary>
    /// <param name="type">The dossier type</param>
    /// <returns>A list containing the query statements for the given dossier</returns>
    private static IEnumerable<string> GetChangeQueriesForDossierTyp(DossierType type)
    {
        // Every type other than Lawyer and Notary falls through to the insolvency queries.
        return type switch
            {
                DossierType.Lawyer => SearchDossierByMailSqlStatements.GetChangedLawyerDossierQueries(),
                DossierType.Notary => SearchDossierByMailSqlStatements.GetChangedNotaryDossierQueries(),
                _ => SearchDossierByMailSqlStatements.GetChangedInsolvencyDossierQueries()
            };
    }

    /// <summary>
    /// Updates the mail addresses of a single dossier
    /// </summary>
    /// <param name="dossierId">The dossier to be updated</param>
    /// <param name="type">the type of the dossier to be updated</param>
    private void UpdateSingleDossier(Guid dossierId, DossierType type)
    {
        // Create new temp table
        // Write all new dossier addresses to the temp table
        // Delete the old dossier addresses from the cache table
        // Copy the new addresses into the cache table and drop the temp table
        
        var newChunkTableName = "\"" + Guid.NewGuid().ToString().Replace("{", string.Empty).Replace("}", string.Empty).Replace("-", string.Empty) + "\"";

        try
        {
            // Created without indices because it only holds one dossier's rows and is dropped
            // right after the copy.
            InitCacheTable(newChunkTableName, withSearchIndices: false);    // Create a temporary cache for the chunk. It does not need search indices while in the cache table.
        }
        catch (Exception ex)
        {
            DI.Resolve<ILogger>().Error(ex, $"Error for table {newChunkTableName} in {GetType().Name}.{nameof(RefreshCache)} (InitCacheTable): ");
            throw;
        }

        // If this fails, the side table is not dropped and the live table is left as it was.
        try
        {
            GatherSingleDossierMailAddresses(newChunkTableName, dossierId, type);
        }
        catch (Exception ex)
        {
            DI.Resolve<ILogger>().Error(ex, $"Error for table {newChunkTableName} in {GetType().Name}.{nameof(RefreshCache)} (GatherSingleDossierMailAddresses): ");
            throw;
        }
        
        ReplaceDossierData(newChunkTableName, dossierId, type);
    }
    
    /// <summary>
    /// Delete all old entries for the single dossier, insert the new ones, and drop the temporary table
    /// </summary>
    /// <param name="tableName">The temporary table to use</param>
    /// <param name="dossierId">The id of the dossier to update</param>
    /// <param name="type">The type of the dossier that is supposed to be updated</param>
    private void ReplaceDossierData(string tableName, Guid dossierId, DossierType type)
    {
        try
        {
            using var cDataAccess = DI.Resolve<IRagDataAccess>();
            
            using var connection = cDataAccess.GetNexusDbConnection(RagProduct.AllProducts, RagDbAliasType.MemoryShared);
            // Delete, copy and drop go out as one batch so that they run back to back. SELECT *
            // relies on the side table having the same column order, which InitCacheTable
            // guarantees.
            using var command = connection.CreateParametrizedCommand($"Delete from {CacheTableName} where DossierId = :Id and DossierType = :Type; " + 
                                                                     $"Insert into {CacheTableName} select * from {tableName}; " +
                                                                     $"Drop table {tableName}",
                                                                     new RagRequestParam[]
                                                                     {
                                                                         new ("Id", DbType.Guid, dossierId),
                                                                         new ("Type", DbType.Int32, (int)type)
                                                                     });
            
            // BeginRead and EndRead bracket the live-table change, and the finally block always
            // releases it, even when the batch fails.
            BeginRead();

            try
            {
                connection.ExecuteNonQuery(command);
            }
            finally
            {
                EndRead();
            }
        }
        catch (Exception ex)
        {
            DI.Resolve<ILogger>().Error(ex, $"Error in {GetType().Name}.{nameof(RefreshCache)}: ");
            throw;
        }
    }
    
    /// <summary>
    /// Writes all dossier mail addresses of a single dossier (using all relevant queries) to the given table
    /// </summary>
    /// <param name="targetTableName">The name of the target table</param>
    /// <param name="dossierId">The given dossier to be refreshed</param>
    /// <param name="type">The type of the dossier to be refreshed</param>
    private static void GatherSingleDossierMailAddresses(string targetTableName, Guid dossierId, DossierType type)
    {
        var product = DossierTypeHelper.ContextForDossierType(type);
        
        // Unlike the change queries, an unknown type is rejected here rather than treated as
        // insolvency.
        var queryList = type switch
        {
            DossierType.Lawyer => SearchDossierByMailSqlStatements.GetLawyerQueriesSingleDossier(),
            DossierType.Notary => SearchDossierByMailSqlStatements.GetNotaryQueriesSingleDossier(),
            DossierType.Insolvency => SearchDossierByMailSqlStatements.GetInsolvencyQueriesSingleDossier(),
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };
        
        LoadSingleDossierAddressesToTable(queryList, product, RagDbAliasType.AppDb, targetTableName, dossierId);
    }
    
    /// <summary>
    /// Loads the single dossier queries from the given list to a given cache. Automatically handles license limitations.
    /// </summary>
    /// <param name="queryList">List of queries to be executed</param>
    /// <param name="context">The context on which to execute the queries</param>
    /// <param name="aliasType">The alias type on which to execute the queries</param>
    /// <param name="targetTableName">Name of the cache's table to be filled</param>
    private static void LoadSingleDossierAddressesToTable(IEnumerable<string> queryList, RagProduct context, RagDbAliasType aliasType, string targetTableName, Guid dossierId)
    {
        using var cDataaccess = DI.Resolve<IRagDataAccess>();
        using var connection = cDataaccess.GetNexusDbConnection(context, aliasType);
        var enumerable = queryList as string[] ?? queryList.ToArray();
        var queryAmount = enumerable.Count();
        var currentQuery = 0;
        
        // Execute all provided SQL statements
        foreach (var item in enumerable)
        {
            currentQuery += 1;
            // Each single-dossier query must declare :Id. Unlike the full load, no join hints are
            // prepended.
            using var command = connection.CreateParametrizedCommand(item, new RagRequestParam[]
                {
                    new ("Id", DbType.Guid, dossierId)
                }
            );
            command.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");
            IDbTransaction? transaction = null;
            try
            {
                using var setupTable = connection.LoadDataTable(command, transaction);
                
                transaction?.Commit();

                // Each query's rows go to the side table straight away, so a failure in a later
                // query leaves earlier rows there, but they never reach the live table.
                WriteDataTableToCacheTable(setupTable, targetTableName, $"RagProduct = {context} | Query = {currentQuery}/{queryAmount}");
                

            }
            catch (Exception exception)
            {
                DI.Resolve<ILogger>().Log(LogLevel.Error, $"{nameof(LoadQueriesToCache)}: Error loading single Dossier Mail data to cache while processing query: {item} Details: {exception}");
                transaction?.Rollback();
                throw;
            }
        }
    }
    
    /// <summary>
    /// Deletes all relevant entries for the given dossier
    /// </summary>
    /// <param name="dossierId">The id of the dossier to evaluate</param>
    /// <param name="type">The dossier type</param>
    private void DeleteSingleDossier(Guid dossierId, DossierType type)
    {
        using var cDataAccess = DI.Resolve<IRagDataAccess>();
        
        using var connection = cDataAccess.GetNexusDbConnection(RagProduct.AllProducts, RagDbAliasType.MemoryShared);
        using var command = CreateDeleteSingleDossierCommand(dossierId, type, connection);
        IDbTransaction? transaction = null;
        // The cache is marked as in use only around the delete, and the finally block always
        // releases it.
        BeginRead();

        try
        {
            connection.ExecuteNonQuery(command, transaction);
            transaction?.Commit();
        }
        catch (Exception ex)
        {
            DI.Resolve<ILogger>().Error(ex);
            transaction?.Rollback();
            throw;
        }
        finally
        {
            EndRead();
        }
    }
  
    /// <summary>
    /// Creates the needed command to delete a single dossier
    /// </summary>
    /// <param name="dossierId">The id of the dossier</param>
    /// <param name="type">The type of the dossier</param>
    /// <param name="connection">The database connection</param>
    /// <returns>The query for deleting the dossier</returns>
    private IDbCommand CreateDeleteSingleDossierCommand(Guid dossierId, DossierType type, IRagDbConnection connection)
    {
        // Only rows matching both id and type are removed, so a dossier id that exists under
        // several types is cleared only for the given type.
        return connection.CreateParametrizedCommand("Delete from " + CacheTableName + " where DossierId = :Id and Dossiertype = :Type", 
        new RagRequestParam[]
            {
                new ("Id", DbType.Guid, dossierId),
                new ("Type", DbType.Int32, type)
            }
        );
    }
}
