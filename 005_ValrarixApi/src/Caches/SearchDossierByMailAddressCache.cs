using System.Collections.Concurrent;
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Api.Aktenfinder.SearchDossierByMail;
using Valrarix.Api.Helpers;
using Valrarix.Api.Interfaces;
using Valrarix.Api.Types;
using Valrarix.Components.DataAccess;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using Valrarix.DataTransfer.Enums;
using Valrarix.GlobalConstants;
using NLog;
using System.Data;
using System.Diagnostics;
using System.Threading.Tasks;
using Valrarix.Aktenfinder.Tools;

namespace Valrarix.Api.Caches;

/// <summary>
/// Caches the dossier Ids by email address. Only the queries that are possible with the given
/// license will be executed. The actual queries to use are provided by the <see cref="SearchDossierByMailSqlStatements"/> class.
///
/// The search table will get a weighting for the entries when initialized depending on the link type. The table's structure
/// is provided by the <see cref="SearchDossierByMailItem">SearchDossierByMailItem</see>'s structure.
/// </summary>
internal partial class SearchDossierByMailAddressCache : MemoryTableBaseCache<SearchDossierByMailItem>, ISearchDossierByMailAddressCacheAdmin, IMemoryTableCacheAdmin<SearchDossierByMailItem>, IBaseCacheAdmin<SearchDossierByMailItem>, IUpdateDossierBasedCache
{
    /// <summary>
    /// Shared by InitializeCacheTable and GatherDossierMailAddresses; it is started and stopped
    /// once per full rebuild, never reset.
    /// </summary>
    private readonly Stopwatch _stopwatch = new();

    /// <summary>
    /// Whether advanced logging guard clause is supposed to be used
    /// </summary>
    private static readonly bool AdvancedCacheLogging = AppSettingsReader.GetBoolValue("Caches:AdvancedLogging");

    /// <summary>
    /// Default Constructor
    /// </summary>
    public SearchDossierByMailAddressCache()
    {
    }
    
    /// <summary>
    /// Initializes the cache's temporary table.
    /// </summary>
    /// <param name="tableName">The name of the table to be used.</param>
    /// <param name="withSearchIndices">Whether to generate search indices or not (for optimized search</param>
    private static void InitCacheTable(string tableName, bool withSearchIndices)
    {
        using var cDataAccess = DI.Resolve<IRagDataAccess>();
        using var connection = cDataAccess.GetNexusDbConnection(RagProduct.AllProducts, RagDbAliasType.MemoryShared);
        // Dropping first lets a rebuild reuse a table name left over from an earlier run without
        // failing on CREATE.
        var dropSql = "DROP TABLE IF EXISTS " + tableName;
        connection.ExecuteNonQuery(dropSql);
        if (AdvancedCacheLogging)
        {
            DI.Resolve<ILogger>().Log(LogLevel.Debug, $"InitCacheTable: Dropped temp table {tableName}.");
        }
    
        // Id is a fresh Guid per row, so one dossier can hold many rows, one per address and link
        // type.
        var sql = "CREATE TABLE " + tableName +
                  " (Id GUID NOT NULL PRIMARY KEY, " +
                  "DossierType INT NOT NULL, " +
                  "DossierId GUID NOT NULL, " +
                  "MailAddress VARCHAR(320) NOT NULL, " +
                  "LinkType INT NOT NULL, " +
                  "Weighting Int NOT NULL); ";
        
        // "Weighting" will be used to express the ordering of index relevance.

        if (withSearchIndices)
        {
            // Addresses are stored upper-cased, and IGNORE CASE lets lookups match regardless of
            // the case used in the query; Weighting follows so hits can be read in relevance
            // order.
            sql += $"Create Index IX_{tableName}_Search_Mail on {tableName} (MailAddress IGNORE CASE, Weighting); ";
            // Serves the per-dossier deletes in ReplaceDossierData and DeleteSingleDossier.
            sql += $"Create Index IX_{tableName}_DossierIdType on {tableName} (DossierId, DossierType)";

            
            if (AdvancedCacheLogging)
            {
                DI.Resolve<ILogger>().Log(LogLevel.Debug, $"InitCacheTable: Added indices to temp table {tableName}.");
            }
        }
        
        connection.ExecuteNonQuery(sql);
        
        if (AdvancedCacheLogging)
        {
            DI.Resolve<ILogger>().Log(LogLevel.Debug, $"InitCacheTable: Created temp table {tableName}.");
        }
    }

    /// <summary>
    /// Converts a data row into a dossier by mail item using the data row's fields.
    /// </summary>
    /// <param name="dataRow">A data row containing all requested fields for a searchable dossier by mail item</param>
    /// <param name="itemList">The item list to add the data row to</param>
    private static void DataRowToDossierByMailItems(DataRow dataRow, ICollection<SearchDossierByMailItem> itemList)
    {
        // Expects the query to return LinkType, Email, MasterArt and AutoRel columns; a missing
        // column throws here and fails the whole query load.
        var linkType = (DossierMailTableLinkType)dataRow["LinkType"];
        var email = dataRow.Field<string?>("Email");

        // Rows without an address produce no entries.
        if (email == null)
        {
            return;
        }
        
        var emailAddresses = email.Split(';');

        foreach (var emailAddress in emailAddresses)    // If there are multiple email addresses, we want each of them to be a hit for the same dossier. Therefore we add a data row for each of them.
        {
            // A failure for one address drops only that address; the other addresses of the same
            // row are still added.
            try
            {
                // Upper-casing here matches WriteEntriesToCache, so every stored address has the
                // same case whichever path wrote it.
                itemList.Add(new (Guid.NewGuid(), dataRow.Field<int>("MasterArt").MasterArtToDossierType(), dataRow.Field<Guid>("AutoRel"), emailAddress.Trim().ToUpper(), linkType, SearchDossierByMailUtils.WeightingFor(linkType)));
            }
            catch
            {
                // Email is not valid / readable by the email address UDT
            }
        }
    }

    /// <summary>
    /// Writes the given dossier mail addresses to the given cache table
    /// </summary>
    /// <param name="entries">The entries to be written</param>
    /// <param name="targetTableName">the name of the table where the changes are to be performed</param>
    private static void WriteEntriesToCache(IEnumerable<SearchDossierByMailItem> entries, string targetTableName)
    {
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        using var connection = dataAccess.GetNexusDbConnection(RagProduct.AllProducts, RagDbAliasType.MemoryShared);
        RagRequestParam[] sqlParams =
        [
            new RagRequestParam("Id", DbType.Guid, null),
            new RagRequestParam("DossierType", DbType.Int32, null),
            new RagRequestParam("DossierId", DbType.Guid, null),
            new RagRequestParam("MailAddress", DbType.String, null),
            new RagRequestParam("LinkType", DbType.Int32, null),
            new RagRequestParam("Weighting", DbType.Int32, null)
        ];
     
        using var command = connection.CreateParametrizedCommand($"INSERT INTO " + targetTableName + " (Id, DossierType, DossierId, MailAddress, LinkType, Weighting) " +
                                                                 "Values(:Id, :DossierType, :DossierId, :MailAddress, :LinkType, :Weighting)", sqlParams, out var parameters);
        
        command.Prepare();
        
        try
        {
            // Materialized once before any parameter is set, so a lazily evaluated source is not
            // run while the prepared command is in use.
            foreach (var entry in entries.ToArray()) // Array needed as some queries delay the evaluation which leads to unsafe programming
            {
                // A failed insert is logged as a warning and skipped, so the table may end up with
                // fewer rows than entries.
                try
                {
                    parameters["Id"].Value = entry.Id;
                    parameters["DossierType"].Value = (int)entry.DossierType;
                    parameters["DossierId"].Value = entry.DossierId;
                    // Normalized again because entries from LoadDataFromList are not built by
                    // DataRowToDossierByMailItems.
                    parameters["MailAddress"].Value = entry.MailAddress.Trim().ToUpper();
                    parameters["LinkType"].Value = (int)entry.LinkType;
                    parameters["Weighting"].Value = entry.Weighting;
                    connection.ExecuteNonQuery(command);
                }
                catch (Exception ex)
                {
                    DI.Resolve<ILogger>().Log(LogLevel.Warn, ex);
                }
            }
        }
        catch (Exception ex)
        {
            DI.Resolve<ILogger>().Log(LogLevel.Error, ex);
            throw;
        }
    }
    
    /// <summary>
    /// Loads the queries from the given list to a given cache. Automatically handles license limitations.
    /// </summary>
    /// <param name="queryList">List of queries to be executed</param>
    /// <param name="context">The context on which to execute the queries</param>
    /// <param name="aliasType">The alias type on which to execute the queries</param>
    /// <param name="targetTableName">Name of the cache's table to be filled</param>
    private void LoadQueriesToCache(IEnumerable<string> queryList, RagProduct context, RagDbAliasType aliasType, string targetTableName)
    {
        using var cDataAccess = DI.Resolve<IRagDataAccess>();
        using var connection = cDataAccess.GetNexusDbConnection(context, aliasType);
        // Materialized once so the count and the loop walk the same sequence.
        var enumerable = queryList as string[] ?? queryList.ToArray();
        var queryAmount = enumerable.Count();
        var currentQuery = 0;
        
        // Execute all provided SQL statements
        foreach (var item in enumerable)
        {
            currentQuery += 1;
            // Prepended to every full-load query to turn off hash and merge joins for that
            // statement.
            var sql = "set $SQL$NO_HASH_JOIN = 1; set $SQL$NO_MERGE_JOIN = 1; " + item;

            using var command = connection.CreateCommand(sql);
            // Full loads read whole product tables, so they use the long-running timeout rather
            // than the default.
            command.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");
            IDbTransaction? transaction = null;
            try
            {
                CacheLoggingHelper.LogCacheInit(CacheName, context, $"{currentQuery}/{queryAmount}");

                // The transaction is always null here, so Commit and Rollback do nothing; each
                // query's data is written separately.
                using var setupTable = connection.LoadDataTable(command, transaction);
                
                transaction?.Commit();

                CacheLoggingHelper.LogCacheDbProgress(CacheName, setupTable.Rows.Count, context, $"{currentQuery}/{queryAmount}");
                
                WriteDataTableToCacheTable(setupTable, targetTableName, $"RagProduct = {context} | Query = {currentQuery}/{queryAmount}");
                
                CacheLoggingHelper.LogCacheDbRowsToModelProgress(CacheName, setupTable.Rows.Count, $"{currentQuery}/{queryAmount}");
            }
            catch (Exception exception)
            {
                DI.Resolve<ILogger>().Log(LogLevel.Error, $"{nameof(LoadQueriesToCache)}: Error loading Dossier Mail data to cache while processing query: {item} Details: {exception}");
                transaction?.Rollback();
                // Rethrown so that one failing query aborts the whole Parallel.Invoke in
                // GatherDossierMailAddresses instead of leaving a partly filled table that looks
                // complete.
                throw;
            }
        }
    }
    
    /// <summary>
    /// Writes the given dossier mail addresses in chunks to the given cache table
    /// </summary>
    /// <param name="entries">The entries to be written</param>
    /// <param name="targetTableName">the name of the table where the changes are to be performed</param>
    private static void WriteEntriesToCacheChunk(List<SearchDossierByMailItem> entries, string targetTableName)
    {
        try
        {
            // Batches of 750 rows, one multi-row INSERT per batch, each on its own connection so
            // batches run in parallel. For example, 2,000 items give batches of 750, 750 and 500.
            Parallel.ForEach(entries.Chunk(750), (chunk) =>
                {
                    using var dataAccess = DI.Resolve<IRagDataAccess>();
                    using var connection = dataAccess.GetNexusDbConnection(RagProduct.AllProducts, RagDbAliasType.MemoryShared);
                    var query = "";
                    for (var i = 0; i < chunk.Length; i++)
                    {
                        // Quotes are stripped from the address because it is spliced straight into
                        // the SQL text; an address with quotes is stored without them.
                        query += $"('{{{chunk[i].Id}}}', {(int)chunk[i].DossierType}, '{{{chunk[i].DossierId}}}', '{StringHelper.RemoveDoubleAndSingleQuotes(chunk[i].MailAddress)}', {(int)chunk[i].LinkType}, '{(int)chunk[i].Weighting}'), ";
                    }
                    
                    // Cuts the trailing ", " from the last tuple. Callers never pass an empty list
                    // into a batch, because Chunk yields no batches for an empty list.
                    var valueTuples = query.Remove(query.Length - 2);
                    valueTuples += ";";
                    
                    using var command = connection.CreateCommand($"INSERT INTO " + targetTableName + " (Id, DossierType, DossierId, MailAddress, LinkType, Weighting)" +
                    $"               VALUES {valueTuples}");
                    command.Prepare();
                    
                    connection.ExecuteNonQuery(command);
                }
            );
        }
        catch (Exception exception)
        {
            DI.Resolve<ILogger>().Log(LogLevel.Error, exception);
            throw;
        }
    }
    
    /// <summary>
    /// Maps the given DataTable to the given targetTablename
    /// </summary>
    /// <param name="dt">The table to perform the mapping on</param>
    /// <param name="targetTableName">The table name of the table where the entries are to be written to</param>
    private static void WriteDataTableToCacheTable(DataTable dt, string targetTableName, string? logInfo = null)
    {
        var model = new List<SearchDossierByMailItem>();

        // Timestamps are only taken when advanced logging is on; otherwise they stay at MinValue
        // and are never read.
        var mappingStartTime = DateTime.MinValue;
        
        if (AdvancedCacheLogging)
        {
            mappingStartTime = DateTime.Now;
            DI.Resolve<ILogger>().Info($"Start mapping {logInfo}...");
        }
        
        foreach (DataRow dataRow in dt.Rows)
        {
            DataRowToDossierByMailItems(dataRow, model);
        }

        if (AdvancedCacheLogging)
        {
            var mappingEndTime = DateTime.Now;
            var elapsedTimeMapping = mappingEndTime - mappingStartTime;
            DI.Resolve<ILogger>().Info($"Finished mapping | {logInfo} | Elapsed time: {elapsedTimeMapping}");
        }
        
        var dbStartTime = DateTime.MinValue;

        if (AdvancedCacheLogging)
        {
            dbStartTime = DateTime.Now;
            DI.Resolve<ILogger>().Info($"Start inserting | {logInfo}...");
        }

        // Rows from all queries of one batch are written together after mapping, so mapping errors
        // never leave a half-written batch for one row.
        WriteEntriesToCacheChunk(model, targetTableName);

        if (AdvancedCacheLogging)
        {
            var dbEndTime = DateTime.Now;
            var elapsedTimeDb = dbEndTime - dbStartTime;
            DI.Resolve<ILogger>().Info($"Finished inserting. | {logInfo} | Elapsed time: {elapsedTimeDb}");
        }
    }

    /// <summary>
    /// Writes all dossier mail addresses to the cache
    /// </summary>
    /// <param name="targetTableName">The name of the table to write the values to</param>
    private void GatherDossierMailAddresses(string targetTableName)
    {
        var licenseInfo = DI.Resolve<ILicenseInfo>();

        // Read once before the parallel loads so that every branch sees the same license state.
        var hasLawyerLicense = licenseInfo.LicensedWinMacsLawyerDossiers;
        var hasNotaryLicense = licenseInfo.LicensedWinMacsNotaryDossiers;
        var hasInsoLicense = licenseInfo.LicensedInsoMacs;

        // ReSharper disable AccessToModifiedClosure
        Parallel.Invoke(
            () =>
            {
                if (hasLawyerLicense)
                {
                    LoadQueriesToCache(SearchDossierByMailSqlStatements.GetLawyerQueriesDossiers(), RagProduct.AllProducts, RagDbAliasType.AppDb, targetTableName); 
                }
            },
            () =>
            {
                if (hasNotaryLicense)
                {
                    LoadQueriesToCache(SearchDossierByMailSqlStatements.GetNotaryQueriesDossiers(), RagProduct.AllProducts, RagDbAliasType.AppDb, targetTableName); 
                }
            },
            () =>
            {
                if (hasInsoLicense)
                {
                    // Insolvency data uses the InsolvenzProdukte context, while lawyer and notary
                    // data use AllProducts.
                    LoadQueriesToCache(SearchDossierByMailSqlStatements.GetInsolvencyQueriesAllDossiers(), RagProduct.InsolvenzProdukte, RagDbAliasType.AppDb, targetTableName); 
                }
            }
        );
        // ReSharper restore AccessToModifiedClosure
        
        _stopwatch.Stop();
        CacheLoggingHelper.LogElapsedTimeCacheInit(CacheName, _stopwatch.ElapsedMilliseconds);
    }
}
