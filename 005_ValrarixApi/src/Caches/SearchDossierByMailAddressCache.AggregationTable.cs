/*
 * Connects the base cache's lifecycle hooks to this class's helpers. InitializeCacheTable starts
 * the stopwatch that GatherDossierMailAddresses, reached through LoadDataFromDb, stops and logs,
 * so initialization should come before loading.
 */
using Valrarix.Api.Aktenfinder.SearchDossierByMail;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;

namespace Valrarix.Api.Caches;

internal partial class SearchDossierByMailAddressCache
{
    private const string CacheName = "SearchDossierByMailAddressCache";

    public override void InitializeCacheTable(string tableName, bool withSearchIndices)
    {
        _stopwatch.Start();

        InitCacheTable(tableName, withSearchIndices);
    }
    
    public override void LoadDataFromDb(string targetTableName)
    {
        GatherDossierMailAddresses(targetTableName);
    }
    
    public override string GetCacheTableName()
    {
        return SearchDossierByMailAdressConsts.SearchByEmailTableName;
    }
    
    /// <summary>
    /// Inserts row by row on the shared memory connection; an entry that fails is logged as a
    /// warning and skipped.
    /// </summary>
    public override void LoadDataFromList(IEnumerable<SearchDossierByMailItem> entries)
    {
        WriteEntriesToCache(entries, CacheTableName);
    }
    
    public override void ClearCacheTable()
    {
        using var cDataaccess = DI.Resolve<IRagDataAccess>();
        var connection = cDataaccess.GetNexusDbConnection(RagProduct.AllProducts, RagDbAliasType.MemoryShared);
        // Removes every row but keeps the table and its indices.
        connection.ExecuteNonQuery("Delete from " + CacheTableName);
    }
}
