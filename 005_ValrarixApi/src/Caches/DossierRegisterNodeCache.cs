/*
 * Keeps the register tree nodes of active dossiers (rows of HistorieStruktur joined to each
 * dossier table with StatusKz = 0) in memory, in one static dictionary per dossier type keyed by
 * dossier id. Init loads every licensed dossier type from the database in parallel under the write
 * lock, and RefreshCache builds fresh dictionaries outside that lock and then swaps them in.
 * UpdateDossier reloads or removes a single dossier, and readers such as SetRegisterNodes and
 * GetItemCount run inside BeginRead/EndRead. GetChangedDossiersWithinTimeFrame only queries which
 * dossiers changed in a time window; it does not touch the cache. Grouping rows into per-dossier
 * lists depends on the SQL returning rows ordered by Masterlink.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using Valrarix.Components.DataAccess;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using Valrarix.DataTransfer.Models;
using Valrarix.DataTransfer.Enums;
using NLog;
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Api.Extensions;
using Valrarix.Api.Helpers;
using Valrarix.Api.Interfaces;
using Valrarix.Api.Services;
using Valrarix.Api.Types;
using static Valrarix.Api.Helpers.StringConstants;
using static Valrarix.Api.Helpers.DossierDatabaseHelpers;

namespace Valrarix.Api.Caches;

/// <summary>
/// Holds no per-instance node data, since the three dictionaries are static. Every write to them
/// goes through CacheLock, and RefreshCache is serialized by RefreshLock.
/// </summary>
internal class DossierRegisterNodeCache: BaseCache<RegisterNode>, IDossierRegisterNodeCache, IDossierRegisterNodeCacheAdmin
{
    private const string DossierRegisterNodeCacheTableName = "RegisterNodeCache";
    private readonly Stopwatch _stopwatch = new();
    /// <summary>
    /// Maps a dossier id (the MasterLink column) to that dossier's nodes. The field is not readonly
    /// because RefreshCache replaces the whole dictionary instead of clearing it.
    /// </summary>
    private static Dictionary<Guid, List<RegisterNode>> _lawyerDossierNodes = new();
    private static Dictionary<Guid, List<RegisterNode>> _notaryDossierNodes = new();
    private static Dictionary<Guid, List<RegisterNode>> _insolvencyDossierNodes = new();
    /// <summary>
    /// Read once when the type is initialized. When true, each bulk load runs an extra COUNT query
    /// so the row count can be logged before the data is fetched.
    /// </summary>
    private static readonly bool AdvancedCacheLogging = AppSettingsReader.GetBoolValue("Caches:AdvancedLogging");

    #region SQL commands
    /// <summary>
    /// Uses the same join and filter as the bulk load query, so the count matches the number of
    /// rows LoadEntriesToCache will read for this dossier type.
    /// </summary>
    private static long GetRowCountAllDossierRegisterNodes(IRagDbConnection connection,
        DossierType dossierType)
    {
        //no logging here since this method is called from LoadEntriesToCache and the logging is done there
        try
        {
            var sql = $"""
                       Select COUNT(*)
                       FROM HistorieStruktur h 
                        inner join {dossierType.GetTableNameForDossier()} a 
                        on (h.Masterlink = a.AutoRel) 
                        where h.MasterArt = {DossierTypeHelper.DossierTypeToMasterArt(dossierType)} and a.StatusKz = 0
                       """;
            // The same two join hint settings are put in front of every statement in this class
            // that uses HistorieStruktur joins.
            var newCommand = connection.CreateCommand(
                "set $SQL$NO_HASH_JOIN = 1; set $SQL$NO_MERGE_JOIN = 1; " + sql);
            newCommand.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");
            return connection.ExecuteScalar(newCommand); 
        }
        catch(Exception exception)
        {
            DI.Resolve<ILogger>().Error(exception, "Error getting row count of RegisterNodeCache entries.");

            // Rethrows after logging, so a failing count also aborts the bulk load that asked for
            // it.
            throw;
        }
    }

    /// <summary>
    /// MasterArt 0, 1 and 2 choose the lawyer, notary and insolvency rows, each joined to its own
    /// dossier table. The order by Masterlink is required: FillFromDataTable needs each dossier's
    /// rows to be next to each other. Any other dossier type gives an empty string, but
    /// LoadDossierNodesFromDb only passes the three handled types.
    /// </summary>
    private static string GetSqlForAllDossierRegisterNodes(DossierType dossierType)
    {
        return dossierType switch
               {
                   DossierType.WinMacsLawyer => $"""
                                                 Select h.AutoRel, h.MasterLink, h.ParentLink, h.Bezeichnung 
                                                       FROM HistorieStruktur h 
                                                         inner join Akten a 
                                                         on (h.Masterlink = a.AutoRel) 
                                                         where h.MasterArt = 0 and a.StatusKz = 0 
                                                         order by h.Masterlink
                                                 """,
                   DossierType.WinMacsNotary => $"""
                                                 Select h.AutoRel, h.MasterLink, h.ParentLink, h.Bezeichnung 
                                                       FROM HistorieStruktur h 
                                                         inner join Notarakten a 
                                                         on (h.Masterlink = a.AutoRel) 
                                                         where h.MasterArt = 1 and a.StatusKz = 0 
                                                         order by h.Masterlink
                                                 """,
                   DossierType.Insolvency => $"""
                                               Select h.AutoRel, h.MasterLink, h.ParentLink, h.Bezeichnung 
                                                     FROM HistorieStruktur h 
                                                       inner join Insoakte a 
                                                       on (h.Masterlink = a.AutoRel) 
                                                       where h.MasterArt = 2 and a.StatusKz = 0 
                                                       order by h.Masterlink
                                               """,
                   _ => ""
               };
    }

    /// <summary>
    /// Same filters as the bulk query, limited to one dossier through the :Id parameter that
    /// LoadSingleDossierToCache binds as a Guid.
    /// </summary>
    private static string GetSqlForSingleDossierRegisterNodes(DossierType dossierType)
    {
        return dossierType switch
        {
            DossierType.WinMacsLawyer => $"""
                                          Select h.AutoRel, h.MasterLink, h.ParentLink, h.Bezeichnung FROM HistorieStruktur h inner join Akten a on (h.Masterlink = a.AutoRel) 
                                                      where h.Masterlink = :Id and h.MasterArt = 0 and a.StatusKz = 0 order by h.Masterlink
                                          """,
            DossierType.WinMacsNotary => $"""
                                          Select h.AutoRel, h.MasterLink, h.ParentLink, h.Bezeichnung FROM HistorieStruktur h inner join Notarakten a on (h.Masterlink = a.AutoRel) 
                                                      where h.Masterlink = :Id and h.MasterArt = 1 and a.StatusKz = 0 order by h.Masterlink
                                          """,
            DossierType.Insolvency => $"""
                                       Select h.AutoRel, h.MasterLink, h.ParentLink, h.Bezeichnung FROM HistorieStruktur h inner join Insoakte a on (h.Masterlink = a.AutoRel) 
                                                      where h.Masterlink = :Id and h.MasterArt = 2 and a.StatusKz = 0 order by h.Masterlink
                                       """,
            _ => ""
        };
    }

    #endregion SQL commands
    /// <summary>
    /// Uses double-checked initialization. The first check skips the lock when the cache is already
    /// loaded. The second check, inside the write lock, stops a thread that was waiting for the
    /// lock from loading a second time.
    /// </summary>
    public override void Init()
    {
        _stopwatch.Start();
        if (Initialized) return;

        CacheLock.EnterWriteLock();
        try
        {
            if (!Initialized)
            {
                // Empties the shared dictionaries in place before filling them. If a load throws,
                // Initialized stays false and the finally block still releases the lock.
                ClearCache();
                LoadDossierNodesFromDb(_lawyerDossierNodes, _notaryDossierNodes, _insolvencyDossierNodes);
                Initialized = true;
            }
        }
        finally
        {
            CacheLock.ExitWriteLock();
        }
        LogInit();
        _stopwatch.Stop();
        CacheLoggingHelper.LogElapsedTimeCacheInit(DossierRegisterNodeCacheTableName, 
            _stopwatch.ElapsedMilliseconds);
    }

    /// <summary>
    /// Decides what to load from the license and from whether the product's database context
    /// exists. Lawyer and notary dossiers both use the WinMacs context. Each parallel branch writes
    /// only to its own dictionary, so the dictionaries are never written from two threads at once.
    /// An exception in any branch reaches the caller wrapped in an AggregateException.
    /// </summary>
    private static void LoadDossierNodesFromDb(Dictionary<Guid, List<RegisterNode>> lawyerDict,
        Dictionary<Guid, List<RegisterNode>> notaryDict,
        Dictionary<Guid, List<RegisterNode>> insolvencyDict)
    {
        using var dataAccess = DI.Resolve<IRagDataAccess>();

        var licenseInfo = DI.Resolve<ILicenseInfo>();
        var searchLawyer = licenseInfo.LicensedWinMacsLawyerDossiers && 
            dataAccess.ContextExists(RagProduct.WinMacs);
        var searchNotary = licenseInfo.LicensedWinMacsNotaryDossiers &&
            dataAccess.ContextExists(RagProduct.WinMacs);
        var searchInsolvency = licenseInfo.LicensedInsoMacs &&
            dataAccess.ContextExists(RagProduct.Inso);

        Parallel.Invoke(
            () =>
            {
                if (searchLawyer)            
                    LoadEntriesToCache(DossierType.WinMacsLawyer, RagProduct.WinMacs, lawyerDict);
            },
            () =>
            {
                if (searchNotary)
                    LoadEntriesToCache(DossierType.WinMacsNotary, RagProduct.WinMacs, notaryDict);
            },
            () =>
            {
                if (searchInsolvency)
                    LoadEntriesToCache(DossierType.Insolvency, RagProduct.Inso, insolvencyDict);
            }
        );
    }

    /// <summary>
    /// Opens its own connection so that the parallel loads never share one.
    /// </summary>
    private static void LoadEntriesToCache(DossierType dossierType,
        RagProduct context, Dictionary<Guid, List<RegisterNode>> dossierNodesDict)
    {
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        using var connection = dataAccess.GetNexusDbConnection(context);
        using var command = connection.CreateCommand(
            "set $SQL$NO_HASH_JOIN = 1; set $SQL$NO_MERGE_JOIN = 1; " + GetSqlForAllDossierRegisterNodes(dossierType));
        command.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");

        IDbTransaction? transaction = null;
        try
        {
            // Without advanced logging, -1 is passed to the logger in place of a count, which
            // saves a second full scan.
            var rowCount = AdvancedCacheLogging 
                ? GetRowCountAllDossierRegisterNodes(connection, dossierType) 
                : -1;
            CacheLoggingHelper.LogCacheInit(DossierRegisterNodeCacheTableName, 
                rowCount, DossierTypeHelper.ContextForDossierType(dossierType),
                dossierType);
            var dt = connection.LoadDataTable(command, transaction);
            transaction?.Commit();

            // From here on, the count is the number of rows actually loaded, not the result of the
            // COUNT query.
            rowCount = dt.Rows.Count;
            //from here on always log loading of DB table
            CacheLoggingHelper.LogCacheDbProgress(DossierRegisterNodeCacheTableName, rowCount,
                DossierTypeHelper.ContextForDossierType(dossierType), dossierType);
            FillFromDataTable(dt, dossierNodesDict, dossierType);
            CacheLoggingHelper.LogCacheDbRowsToModelProgress(DossierRegisterNodeCacheTableName, rowCount,
                DossierTypeHelper.ContextForDossierType(dossierType), dossierType);
        }
        catch (Exception e)
        {
            DI.Resolve<ILogger>().Error(e);
            transaction?.Rollback();
            // Rethrows so that Init or RefreshCache fails instead of marking a partly filled cache
            // as ready.
            throw;
        }
    }

    /// <summary>
    /// Runs the database query before taking the write lock, so readers are not blocked during the
    /// round trip. Only the FillFromDataTable step runs under the lock. FillFromDataTable replaces
    /// this dossier's list. If the query returns no rows, the dictionary is left as it is.
    /// </summary>
    private static void LoadSingleDossierToCache(Guid dossierId,
        DossierType dossierType, RagProduct context, Dictionary<Guid, List<RegisterNode>> dossierNodesDict)
    {
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        using var connection = dataAccess.GetNexusDbConnection(context);
        using var command = connection.CreateParametrizedCommand(
            "set $SQL$NO_HASH_JOIN = 1; set $SQL$NO_MERGE_JOIN = 1; " + GetSqlForSingleDossierRegisterNodes(dossierType),
            new RagRequestParam("Id", DbType.Guid, dossierId));
        command.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");

        DataTable dt;
        IDbTransaction? transaction = null;
        try
        {
            dt = connection.LoadDataTable(command, transaction);
            transaction?.Commit();
        }
        catch (Exception e)
        {
            DI.Resolve<ILogger>().Error(e);
            transaction?.Rollback();
            throw;
        }

        CacheLock.EnterWriteLock();
        try
        {
            FillFromDataTable(dt, dossierNodesDict, dossierType);
        }
        finally
        {
            CacheLock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Builds one list per run of equal MasterLink values and stores it when the value changes or
    /// the rows end. Example: rows with ids A, A, B store A with 2 nodes when B is reached, then
    /// store B with 1 node after the loop. Storing through the indexer replaces any list already
    /// present for that id. If one dossier's rows were not next to each other, its last run would
    /// overwrite the earlier ones.
    /// </summary>
    private static void FillFromDataTable(DataTable dt, Dictionary<Guid, List<RegisterNode>> dossierNodesDict, DossierType dossierType)
    {
        Guid lastDossierId = Guid.Empty;
        List<RegisterNode>? lastList = null;

        foreach (DataRow dr in dt.Rows)
        {
            var dossierId = dr.Field<Guid>("MasterLink");

            if (!lastDossierId.Equals(dossierId))
            {
                if (lastList != null) dossierNodesDict[lastDossierId] = lastList;
                lastList = new List<RegisterNode>();
                lastDossierId = dossierId;
            }
            
            // lastList is always non-null here, because the first row always creates it.
            lastList?.Add(MapDataRowToRegisterNode(dr, dossierId, dossierType));
        }
        
        if (lastList != null) dossierNodesDict[lastDossierId] = lastList;
    }

    /// <summary>
    /// Field&lt;Guid&gt; throws on a DBNull value, so AutoRel and Parentlink must be non-null.
    /// Description may be null.
    /// </summary>
    private static RegisterNode MapDataRowToRegisterNode(DataRow dr, Guid dossierId, DossierType dossierType) =>
        new RegisterNode()
        {
            Id = dr.Field<Guid>("AutoRel"),
            DossierId = dossierId,
            Parentlink = dr.Field<Guid>("Parentlink"),
            Description = dr.Field<string>("Bezeichnung"),
            DossierType = dossierType
        };

    /// <summary>
    /// Clears the current dictionary objects; it does not replace them.
    /// </summary>
    private static void ClearCache()
    {
        _lawyerDossierNodes.Clear();
        _notaryDossierNodes.Clear();
        _insolvencyDossierNodes.Clear();
    }

    /// <summary>
    /// Fills the cache from the supplied nodes instead of the database. Nodes are grouped by their
    /// own DossierType and DossierId, keeping the input order within each dossier. Nodes whose type
    /// has no dictionary are skipped. An empty input leaves an empty cache that is still marked
    /// initialized.
    /// </summary>
    public override void Init(IEnumerable<RegisterNode> entries)
    {
        CacheLock.EnterWriteLock();
        try
        {
            ClearCache();
            // Enumerates the input at most once, whether it arrives as an array or as a lazy
            // sequence.
            var registerNodes = entries as RegisterNode[] ?? entries.ToArray();
            if (registerNodes.Any())
            {
                foreach (var regNode in registerNodes)
                {
                    var dict = GetNodeDictForDossierType(regNode.DossierType);
                    if (dict == null) continue;
                    if (!dict.TryGetValue(regNode.DossierId, out var value))
                    {
                        value = new List<RegisterNode> { regNode };
                        dict.Add(regNode.DossierId, value);
                    }
                    else
                        value.Add(regNode);
                }
            }

            Initialized = true;
        }
        finally
        {
            CacheLock.ExitWriteLock();
        }
        LogInit();
    }

    private static Dictionary<Guid, List<RegisterNode>>? GetNodeDictForDossierType(DossierType dossierType) =>
        dossierType switch
        {
            DossierType.WinMacsLawyer => _lawyerDossierNodes,
            DossierType.WinMacsNotary => _notaryDossierNodes,
            DossierType.Insolvency => _insolvencyDossierNodes,
            _ => null
        };

    /// <summary>
    /// RefreshLock allows only one refresh at a time. Before the first successful load, a refresh
    /// simply runs Init.
    /// </summary>
    public override void RefreshCache()
    {
        lock (RefreshLock)
        {
            if (!Initialized)
            {
                Init();
                return;
            }

            //load everything from database first, and then enter write lock
            var newLawyerNodes = new Dictionary<Guid, List<RegisterNode>>();
            var newNotaryNodes = new Dictionary<Guid, List<RegisterNode>>();
            var newInsolvencyNodes = new Dictionary<Guid, List<RegisterNode>>();
            // This slow database load runs without the write lock, so readers keep seeing the old
            // data until the swap below.
            LoadDossierNodesFromDb(newLawyerNodes, newNotaryNodes, newInsolvencyNodes);

            CacheLock.EnterWriteLock();
            try
            {
                // Replacing the three references under the write lock means a reader sees either
                // all old dictionaries or all new ones.
                _lawyerDossierNodes = newLawyerNodes;
                _notaryDossierNodes = newNotaryNodes;
                _insolvencyDossierNodes = newInsolvencyNodes;
            }
            finally
            {
                CacheLock.ExitWriteLock();
            }
            LogRefresh();
        }
    }

    /// <summary>
    /// Does nothing before the cache is initialized. A Delete removes the dossier's entry. Any
    /// other operation reloads that dossier's nodes from the database.
    /// </summary>
    public void UpdateDossier(ChangedDossierInfo info)
    {
        if (!IsInitialized) return;

        if (info.Operation == CacheUpdateOperation.Delete)
        {
            DeleteDossierRegisterNode(info.DossierId, info.DossierType);
            return;
        }
        UpdateDossierRegisterNode(info.DossierId, info.DossierType);            
    }

    //returns the dossiers whose register nodes were changed in the time frame 
    //between `from` and `to`
    public IEnumerable<ChangedDossierInfo> GetChangedDossiersWithinTimeFrame(DateTime from, DateTime to,
        bool checkLawyerDossiers, bool checkNotaryDossiers, bool checkInsolvencyDossiers)
    {
        // A ConcurrentBag is used because up to three branches add to it at the same time. The
        // order of the returned items is not defined, and a dossier appears at most once per type.
        var changedDossierRegisterNodes = new ConcurrentBag<ChangedDossierInfo>();
        Parallel.Invoke(
            () =>
            {
                if (checkLawyerDossiers)
                    GatherChangedDossierRegisterNodes(changedDossierRegisterNodes,
                        DossierType.WinMacsLawyer, from, to);
            },
            () =>
            {
                if (checkNotaryDossiers)
                    GatherChangedDossierRegisterNodes(changedDossierRegisterNodes,
                        DossierType.WinMacsNotary, from, to);
            },
            () =>
            {
                if (checkInsolvencyDossiers)
                    GatherChangedDossierRegisterNodes(changedDossierRegisterNodes,
                        DossierType.Insolvency, from, to);
            }
        );
        return changedDossierRegisterNodes;
    }
        
    /// <summary>
    /// Logs database errors here and does not rethrow them. A failing dossier type then adds
    /// nothing, and the other types still return their results. Each result is reported as an
    /// Update.
    /// </summary>
    private static void GatherChangedDossierRegisterNodes(ConcurrentBag<ChangedDossierInfo> changedRegisterNodeDossiers, DossierType type, DateTime from, DateTime to)
    {
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        var context = DossierTypeHelper.ContextForDossierType(type);

        using var connection = dataAccess.GetNexusDbConnection(context);
        using var command = GetDbCommandChangedDossierRegisterNodes(connection, type,
            from, to);
        command.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");

        IDbTransaction? transaction = null;
        try
        {
            using var dt = connection.LoadDataTable(command, transaction);
            transaction?.Commit();

            foreach (DataRow dr in dt.Rows)
            {
                changedRegisterNodeDossiers.Add(new ChangedDossierInfo(dr.Field<Guid>(Field.AutoRel), type,
                    CacheUpdateOperation.Update));
            }
        }
        catch (Exception e)
        {
            DI.Resolve<ILogger>().Error(e);
            transaction?.Rollback();
        }
    }

    /// <summary>
    /// Uses a window that excludes from and includes to: a change at exactly from is skipped, and a
    /// change at exactly to is counted. Two windows that share a boundary therefore never report
    /// the same change twice. There is no join to the dossier table, so dossiers with any StatusKz
    /// are returned.
    /// </summary>
    private static IDbCommand GetDbCommandChangedDossierRegisterNodes(
        IRagDbConnection connection,
        DossierType type,
        DateTime from, DateTime to)
    {
        var sql = $"""
                   SELECT DISTINCT hs.Masterlink AS {Field.AutoRel} FROM 
                   (SELECT MasterArt, Masterlink 
                    FROM HistorieStruktur 
                    WHERE {Field.LastChangeDate} > :FromTime and {Field.LastChangeDate} <= :ToTime) hs 
                   WHERE hs.MasterArt = {DossierTypeHelper.DossierTypeToMasterArt(type)}
                   """;
        return connection.CreateParametrizedCommand(sql,
            new RagRequestParam("FromTime", DbType.DateTime, from),
            new RagRequestParam("ToTime", DbType.DateTime, to));
    }

    /// <summary>
    /// Dossier types with no dictionary are ignored, so no query is run for them.
    /// </summary>
    private static void UpdateDossierRegisterNode(Guid dossierId, DossierType type)
    {
        var dict = GetNodeDictForDossierType(type);
        if(dict != null)
            LoadSingleDossierToCache(dossierId, type,
                DossierTypeHelper.ContextForDossierType(type), dict);
    }

    /// <summary>
    /// Removing an id that is not present does nothing. The early return still runs the finally
    /// block, so the lock is released.
    /// </summary>
    private static void DeleteDossierRegisterNode(Guid dossierId, DossierType type)
    {
        CacheLock.EnterWriteLock();
        try
        {
            var dict = GetNodeDictForDossierType(type);
            if (dict == null) return;

            dict.Remove(dossierId);
            
        }
        finally
        {
            CacheLock.ExitWriteLock();
        }
    }
    
    /// <summary>
    /// Returns the total number of nodes over all dossiers, not the number of dossiers. Example:
    /// lawyer lists of 3 and 4 nodes, no notary dossiers and one insolvency list of 5 give 12.
    /// Interlocked.Add is needed because the three branches add to the same local variable.
    /// </summary>
    protected override long GetItemCount()
    {
        BeginRead();
        try
        {
            var count = 0;

            Parallel.Invoke(
                () => { Interlocked.Add(ref count, GetDossierRegisterCount(_lawyerDossierNodes)); },
                () => { Interlocked.Add(ref count, GetDossierRegisterCount(_notaryDossierNodes)); },
                () => { Interlocked.Add(ref count, GetDossierRegisterCount(_insolvencyDossierNodes)); }
            );

            return count;
        }
        finally
        {
            EndRead();
        }
    }

    /// <summary>
    /// Adds up the list lengths; an empty dictionary gives 0.
    /// </summary>
    private static int GetDossierRegisterCount(Dictionary<Guid, List<RegisterNode>> dict) => 
        dict.Values.Sum(x => x.Count);

    /// <summary>
    /// Holds one read lock for the whole parallel loop, so a refresh cannot swap the dictionaries
    /// partway through. Each iteration writes only to its own dossier object.
    /// </summary>
    public void SetRegisterNodes(List<Dossier> dossiers)
    {
        BeginRead();
        try
        {
            Parallel.ForEach(dossiers, dossier =>
            {
                dossier.RegisterNodes = GetRegisterNodesForDossier(dossier);
            });
        }
        finally
        {
            EndRead();
        }
    }

    /// <summary>
    /// A dossier with no cached entry gets an empty collection, never null. The order comes from
    /// RegisterNodeService.SortRegisterNodes, not from the database order.
    /// </summary>
    private static ObservableCollection<RegisterNode> GetRegisterNodesForDossier(Dossier dossier)
    {
        var nodesForDossier = GetCachedRegisterNodesforDossier(dossier);

        if (nodesForDossier == null)
        {
            return new ObservableCollection<RegisterNode>();
        }

        //put the RegisterNode list into correct order
        return RegisterNodeService.SortRegisterNodes(nodesForDossier).ToObservableCollection();
    }

    /// <summary>
    /// Chooses the dictionary from dossier.Type and returns the cached list object itself. It
    /// returns null for an unknown type or a dossier that is not cached.
    /// </summary>
    private static List<RegisterNode>? GetCachedRegisterNodesforDossier(Dossier dossier)
    {
        var dict = GetNodeDictForDossierType(dossier.Type);
        return dict != null && dict.TryGetValue(dossier.Id, out var dossierRegisterNodes)
            ? dossierRegisterNodes
            : null;
    }
}
