/*
 * Keeps an in-memory shared table of per-user master access rights to lawyer and notary dossiers,
 * and uses it to filter dossier lists. A full load reads every right from the application
 * database, joins it to the dossiers it covers, and inserts the rows into the memory table in
 * parallel chunks. Periodic refreshes check for rights changed in a time window, or for a drop in
 * the source row count, and then hand off to the base class's RefreshCache. Filtering only queries
 * the memory table, inside BeginRead/EndRead pairs from the base class. Every database step, full
 * load and refresh is skipped when the WmSafeguard license is off.
 */
using Valrarix.Api.Helpers;
using Valrarix.Api.Interfaces;
using Valrarix.Api.Types;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using Valrarix.DataTransfer.Enums;
using Valrarix.DataTransfer.Models;
using System.Collections.Concurrent;
using System.Data;
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Components.DataAccess;

namespace Valrarix.Api.Caches.WmSafeGuard;

/// <summary>
/// Rows are keyed by the right's Id, not by dossier, because one right can expand to many dossier
/// rows.
/// </summary>
internal class WmSafeGuardMasterAccessMasterAccessRightsCache : MemoryTableBaseCache<WmSafeGuardMasterDossierInfo>, IWmSafeGuardMasterAccessRights, IWmSafeGuardMasterAccessCacheAdmin
{
    private const string SafeGuardMasterCacheTableName = "SafeGuardMasterCache";
    /// <summary>
    /// Source row count taken right after the last full load from the database; it stays 0 until
    /// such a load has run.
    /// </summary>
    private static long _lastDbRowCount;
    
    /// <summary>
    /// Deletes all rows but keeps the table and its indices, unlike InitializeCacheTable, which
    /// drops and recreates the table.
    /// </summary>
    public override void ClearCacheTable()
    {
        using var rdb = DI.Resolve<IRagDataAccess>();
        var connection = rdb.GetNexusDbConnection(RagProduct.Core, RagDbAliasType.MemoryShared);
        connection.ExecuteNonQuery("Delete from SafeGuardMasterCache");
    }
    
    public override string GetCacheTableName()
    {
        return SafeGuardMasterCacheTableName;
    }

    public override void InitializeCacheTable(string tableName, bool withSearchIndices)
    {
        using var rdb = DI.Resolve<IRagDataAccess>();
        using var connection = rdb.GetNexusDbConnection(RagProduct.Core, RagDbAliasType.MemoryShared);
        // Dropping first lets a repeated initialization rebuild the table with the current column
        // set and index choice.
        var sql = "DROP TABLE IF EXISTS " + tableName;
        connection.ExecuteNonQuery(sql);

        // A Referat or SBRA entry gives one row for each of its dossiers, so an Id can repeat.
        // UserName holds at most 5 characters.
        sql = "CREATE TABLE " + tableName + " (Id GUID NOT NULL, UserName VARCHAR(5) NOT NULL, DossierType INT NOT NULL, DossierId GUID NOT NULL, ReadOnly Boolean NOT NULL); Create Index IX_" + tableName + "_Primary on " + tableName + " (Id); ";

        // Without this index, per-dossier lookups in RemoveLockedDossiers can only use the Id
        // index.
        if (withSearchIndices)
        {
            // With search indices, lookups by user, type and dossier use a second index that allows
            // several entries for the same combination.
            sql += $"Create Index IX_{tableName}_Search_UserNameDossier on {tableName} (UserName, DossierType, DossierId); ";
        }

        connection.ExecuteNonQuery(sql);
    }

    public override void LoadDataFromDb(string targetTableName)
    {
        var licenseInfo = DI.Resolve<ILicenseInfo>();
        // Without the license, the table is left empty and the stored row count is not updated.
        if (licenseInfo.LicensedWmSafeguard)
        {
            LoadAllSafeGuardMasterEntries(targetTableName);
            // Counted after the load so that a later HasDbRowCountChanged compares against the
            // state that was just cached.
            _lastDbRowCount = GetCurrentDbRowCount();
        }
    }

    /// <summary>
    /// Counts the AutoRel column of BenutzerMasterZugriffsrechte in the application database,
    /// meaning non-null values only.
    /// </summary>
    private static long GetCurrentDbRowCount()
    {
        using var rdb = DI.Resolve<IRagDataAccess>();
        using var connection = rdb.GetNexusDbConnection(RagProduct.Core, RagDbAliasType.AppDb);
        var sql = "Select count(Autorel) from BenutzerMasterZugriffsrechte";

        var cmd = connection.CreateCommand(sql);
        // The transaction stays null, so the null-conditional Commit and Rollback calls below do
        // nothing.
        IDbTransaction? trans = null;
        long result;
        
        try
        {
            result = connection.ExecuteScalar(cmd, trans);
            trans?.Commit();
        }
        catch (Exception exc)
        {
            DI.Resolve<NLog.ILogger>().Error(exc);
            trans?.Rollback();
            // Logs and rethrows the error, so a failed count also fails LoadDataFromDb or the
            // refresh check.
            throw;
        }

        return result;
    }

    /// <summary>
    /// True only when the current count is lower than the last recorded one. For example, 120
    /// recorded and 118 now gives true, while 118 recorded and 120 now gives false. Removed rows
    /// cannot show up in the LastChangeDate query, so a shrinking count is what exposes them.
    /// </summary>
    private static bool HasDbRowCountChanged()
    {
        return _lastDbRowCount > GetCurrentDbRowCount();
    }

    private static void LoadAllSafeGuardMasterEntries(string targetTableName)
    {
        using var rdb = DI.Resolve<IRagDataAccess>();
        var licenseInfo = DI.Resolve<ILicenseInfo>();
        if (licenseInfo.LicensedWmSafeguard)
        {
            // Each dossier kind needs its own license and an existing Core context; otherwise that
            // branch writes nothing.
            var searchLawyer = licenseInfo.LicensedWinMacsLawyerDossiers && rdb.ContextExists(RagProduct.Core);
            var searchNotary = licenseInfo.LicensedWinMacsNotaryDossiers && rdb.ContextExists(RagProduct.Core);

            // Both kinds are read and written at the same time into the same target table. An
            // unlicensed kind gets an empty collection, so its WriteEntriesToCache call inserts no
            // rows.
            Parallel.Invoke(() => WriteEntriesToCache(searchLawyer ? GetAllSafeGuardMasterEntriesForType(DossierType.Akten) : [], targetTableName),
                () => WriteEntriesToCache(searchNotary ? GetAllSafeGuardMasterEntriesForType(DossierType.Notaraktenstamm) : [], targetTableName));
        }
    }

    /// <summary>
    /// Loads every right of one dossier kind as mapped entries. Any database or mapping error is
    /// logged and rethrown, and no partial list is returned.
    /// </summary>
    private static List<WmSafeGuardMasterDossierInfo> GetAllSafeGuardMasterEntriesForType(DossierType type)
    {
        List<WmSafeGuardMasterDossierInfo> result = [];

        using var rdb = DI.Resolve<IRagDataAccess>();
        using var connection = rdb.GetNexusDbConnection(RagProduct.Core, RagDbAliasType.AppDb);
        var cmd = CreateDbCommandAllSafeGuardMasterInfos(connection, type);
        IDbTransaction? trans = null;
        // Reading all rights joined to all dossiers can be slow, so the long-running timeout from
        // app settings is used.
        cmd.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");
        try
        {
            using var dt = connection.LoadDataTable(cmd, trans);
            trans?.Commit();
            result.AddRange(DataTableService.MapDataTableToSafeGuardInfos(dt, type));
        }
        catch (Exception exc)
        {
            DI.Resolve<NLog.ILogger>().Error(exc);
            trans?.Rollback();
            throw;
        }

        return result;
    }

    /// <summary>
    /// Builds the full-load query for one dossier kind. For Akten, a right matches a dossier in
    /// three ways. With MasterArt 0, MasterLink is the dossier's AutoRel. With MasterArt 2,
    /// MasterLink points to a Referate row whose ReferatNr equals the dossier's Referat. With
    /// MasterArt 3, the SBRA values are equal. Any other type gets the Notarakten query, which only
    /// joins MasterArt 1 rows directly on MasterLink.
    /// </summary>
    private static IDbCommand CreateDbCommandAllSafeGuardMasterInfos(IRagDbConnection connection, DossierType type)
    {
        if (type == DossierType.Akten)
        {
            return connection.CreateCommand("SELECT Distinct BMZ.AutoRel as ID, A.AutoRel as DossierId, BMZ.Benutzer as Benutzer, BMZ.NurLesend as ReadOnly \r\n                    FROM Akten A INNER JOIN BenutzerMasterZugriffsrechte BMZ ON\r\n                    (\r\n                        (BMZ.MasterArt = 0 and BMZ.MasterLink = A.AutoRel)\r\n                        or \r\n                        (\r\n                            BMZ.MasterArt = 2 and A.Referat in ( \r\n                                SELECT R.ReferatNr FROM Referate R \r\n                                WHERE R.AutoRel = BMZ.MasterLink \r\n                            )\r\n                        )\r\n                        or\r\n                        (\r\n                            BMZ.MasterArt = 3 and A.SBRA = BMZ.SBRA\r\n                        )\r\n                    )");
        }

        return connection.CreateCommand("SELECT BMZ.AutoRel as Id, A.AutoRel as DossierId, BMZ.Benutzer as Benutzer, BMZ.NurLesend as ReadOnly FROM Notarakten A\r\n                    INNER JOIN BenutzerMasterZugriffsrechte BMZ ON BMZ.MasterLink = A.AutoRel\r\n                    WHERE BMZ.MasterArt = 1");
    }

    /// <summary>
    /// Same joins as the full-load query, limited to rights whose LastChangeDate lies in the
    /// window, with both ends included. Only the rights' own change date is filtered, not the
    /// dossiers'.
    /// </summary>
    private static IDbCommand CreateDbCommandSafeGuardMasterInfosWithinTimeFrame(IRagDbConnection connection, DossierType type, DateTime from, DateTime to)
    {
        if (type == DossierType.Akten)
        {
            return connection.CreateParametrizedCommand("SELECT Distinct BMZ.AutoRel as ID, A.AutoRel as DossierId, BMZ.Benutzer as Benutzer, BMZ.NurLesend as ReadOnly \r\n                    FROM Akten A INNER JOIN BenutzerMasterZugriffsrechte BMZ ON\r\n                    (\r\n                        (BMZ.MasterArt = 0 and BMZ.MasterLink = A.AutoRel)\r\n                        or \r\n                        (\r\n                            BMZ.MasterArt = 2 and A.Referat in ( \r\n                                SELECT R.ReferatNr FROM Referate R \r\n                                WHERE R.AutoRel = BMZ.MasterLink \r\n                            )\r\n                        )\r\n                        or\r\n                        (\r\n                            BMZ.MasterArt = 3 and A.SBRA = BMZ.SBRA\r\n                        )\r\n                    ) \r\n                    AND BMZ.LastChangeDate >= :fromDt and BMZ.LastChangeDate <= :toDt",
                new RagRequestParam("fromDt", DbType.DateTime, from),
                new RagRequestParam("toDt", DbType.DateTime, to));
        }

        return connection.CreateParametrizedCommand("SELECT BMZ.AutoRel as Id, A.AutoRel as DossierId, BMZ.Benutzer as Benutzer, BMZ.NurLesend as ReadOnly FROM Notarakten A\r\n                    INNER JOIN BenutzerMasterZugriffsrechte BMZ ON BMZ.MasterLink = A.AutoRel\r\n                    WHERE BMZ.MasterArt = 1 \r\n                    AND BMZ.LastChangeDate >= :fromDt and BMZ.LastChangeDate <= :toDt",
            new RagRequestParam("fromDt", DbType.DateTime, from),
            new RagRequestParam("toDt", DbType.DateTime, to));
    }

    /// <summary>
    /// Splits the entries into chunks of 250 and inserts the chunks in parallel, each with its own
    /// connection, because a connection must not be shared across threads. For example, 1001
    /// entries give 4 chunks of 250 and one chunk of 1.
    /// </summary>
    private static void WriteEntriesToCache(IEnumerable<WmSafeGuardMasterDossierInfo> safeGuardEntries, string targetTableName)
    {
        Parallel.ForEach(safeGuardEntries.Chunk(250), entries =>
        {
            using var rdb = DI.Resolve<IRagDataAccess>();
            using var connection = rdb.GetNexusDbConnection(RagProduct.Core, RagDbAliasType.MemoryShared);
            InsertSafeGuardChunkToTable(targetTableName, connection, entries);
        });
    }
    
    /// <summary>
    /// Builds and prepares one insert command per chunk, then only swaps the parameter values for
    /// each item. The parameters start as null and are filled by FillParameterList before every
    /// execution.
    /// </summary>
    private static void InsertSafeGuardChunkToTable(string targetTableName, IRagDbConnection connection, WmSafeGuardMasterDossierInfo[] items, IDbTransaction? transaction = null)
    {
        RagRequestParam[] rParams =
        [
            new("Id", DbType.Guid, null),
            new("UserName", DbType.String, null),
            new("DossierType", DbType.Int32, null),
            new("DossierId", DbType.Guid, null),
            new("ReadOnly", DbType.Boolean, null)
        ];

        var sql = "insert into " + targetTableName + " (Id, UserName, DossierType, DossierId, ReadOnly) Values(:Id, :UserName, :DossierType, :DossierId, :ReadOnly)";

        using var cmd = connection.CreateParametrizedCommand(sql, rParams, out var parameterList);
        cmd.Prepare();

        try
        {
            // Rows go in one at a time. If one insert fails, the rows of this chunk already
            // inserted stay, because callers pass no transaction.
            foreach (var item in items)
            {
                FillParameterList(parameterList, item);
                connection.ExecuteNonQuery(cmd, transaction);
            }
        }
        catch (Exception exc)
        {
            // Rethrowing makes Parallel.ForEach end with an AggregateException, which the load
            // callers receive.
            DI.Resolve<NLog.ILogger>().Error(exc);
            throw;
        }
    }

    private static void FillParameterList(IRagCommandParameterList parameterList, WmSafeGuardMasterDossierInfo item)
    {
        parameterList["Id"].Value = item.Id;
        parameterList["UserName"].Value = item.UserName;
        // Stored as an int to match the INT DossierType column and the int value that
        // RemoveLockedDossiers binds when it queries.
        parameterList["DossierType"].Value = (int)item.DossierType;
        parameterList["DossierId"].Value = item.DossierId;
        parameterList["ReadOnly"].Value = item.ReadOnly;
    }

    /// <summary>
    /// Writes straight into the live cache table rather than into a given target, and checks no
    /// license.
    /// </summary>
    public override void LoadDataFromList(IEnumerable<WmSafeGuardMasterDossierInfo> entries)
    {
        WriteEntriesToCache(entries, SafeGuardMasterCacheTableName);
    }
    
    /// <summary>
    /// The changed entries are only tested for presence; any hit, or a dropped row count, triggers
    /// a full RefreshCache instead of updating single rows.
    /// </summary>
    public void RefreshChangedItemsWithinTimeFrame(DateTime from, DateTime to)
    {
        var licenseInfo = DI.Resolve<ILicenseInfo>();
        if (licenseInfo.LicensedWmSafeguard)
        {
            var entries = GetChangedItemsWithinTimeFrame(from, to);
            
            if (entries.Any() || HasDbRowCountChanged())
            {
                RefreshCache();
            }
        }
    }
    
    /// <summary>
    /// Queries both dossier kinds in parallel, and a kind only when its license is set. A
    /// ConcurrentBag collects the results because both branches add to it at the same time; it is
    /// copied into a List before being returned.
    /// </summary>
    private static IEnumerable<WmSafeGuardMasterDossierInfo> GetChangedItemsWithinTimeFrame(DateTime from, DateTime to)
    {
        var resultItems = new ConcurrentBag<WmSafeGuardMasterDossierInfo>();
        
        var licenseInfo = DI.Resolve<ILicenseInfo>();
        var hasLawyerLicense = licenseInfo.LicensedWinMacsLawyerDossiers;
        var hasNotaryLicense = licenseInfo.LicensedWinMacsNotaryDossiers;
        
        Parallel.Invoke(
            () => { if (hasLawyerLicense) GetChangedItemsWithinTimeFrameForType(resultItems, from, to, DossierType.Akten); },
            () => { if (hasNotaryLicense) GetChangedItemsWithinTimeFrameForType(resultItems, from, to, DossierType.Notaraktenstamm); });

        List<WmSafeGuardMasterDossierInfo> convertedList = [];
        convertedList.AddRange(resultItems);
        
        return convertedList;
    }
    
    /// <summary>
    /// Unlike the full load, this does not check whether the Core context exists. The license is
    /// checked again here even though callers already check it.
    /// </summary>
    private static void GetChangedItemsWithinTimeFrameForType(ConcurrentBag<WmSafeGuardMasterDossierInfo> resultCollection, DateTime from, DateTime to, DossierType type)
    {
        var licenseInfo = DI.Resolve<ILicenseInfo>();
        if (licenseInfo.LicensedWmSafeguard)
        {
            using var rdb = DI.Resolve<IRagDataAccess>();
            using var connection = rdb.GetNexusDbConnection(RagProduct.Core, RagDbAliasType.AppDb);
            var cmd = CreateDbCommandSafeGuardMasterInfosWithinTimeFrame(connection, type, from, to);
            cmd.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");
            IDbTransaction? trans = null;
            try
            {
                using var dt = connection.LoadDataTable(cmd, trans);
                trans?.Commit();

                var list = DataTableService.MapDataTableToSafeGuardInfos(dt, type);
                foreach(var item in list)
                {
                    resultCollection.Add(item);
                }
            }
            catch (Exception exc)
            {
                DI.Resolve<NLog.ILogger>().Error(exc);
                trans?.Rollback();
                throw;
            }
        }
    }

    /// <summary>
    /// An empty list or an unlicensed user returns the given list unchanged without touching the
    /// cache; only the licensed, non-empty case can throw for a blank username.
    /// </summary>
    public List<Dossier> ApplyWmSafeguardFilter(User user, List<Dossier> dossiers)
    {
        if (dossiers.Any() && user.LicensedWmSafeguard)
        {
            dossiers = RemoveLockedDossiers(dossiers, user.Username);
        }

        return dossiers;
    }

    /// <summary>
    /// Applies the filter only to users with at least one cache row. For such a user, a dossier
    /// stays only when a row exists with ReadOnly false for that user, dossier type and dossier Id.
    /// Dossiers with no row, or only read-only rows, are dropped. For example, a user with rows for
    /// dossiers A (writable) and B (read-only) who filters [A, B, C] gets back [A].
    /// </summary>
    private List<Dossier> RemoveLockedDossiers(List<Dossier> dossiers, string userName)
    {
        if (string.IsNullOrWhiteSpace(userName))
        {
            throw new ArgumentException("userName must not be empty.");
        }

        using var rdb = DI.Resolve<IRagDataAccess>();
        using var connection = rdb.GetNexusDbConnection(RagProduct.Core, RagDbAliasType.MemoryShared);
        // A user with no rows at all keeps every dossier.
        if (this.HasAnySafeGuardEntries(userName, connection))
        {
            List<Dossier> visibleDossiers = new();
            RagRequestParam[] rParams =
            {
                new("UserName", DbType.String, userName),
                new("DossierType", DbType.Int32, null),
                new("DossierId", DbType.Guid, null)
            };

            // One prepared command is reused for every dossier; only DossierType and DossierId
            // change per iteration, while UserName stays fixed.
            var cmd = connection.CreateParametrizedCommand("Select count(Id) from SafeGuardMasterCache where UserName = :UserName and DossierType = :DossierType and DossierId = :DossierId and ReadOnly = false", rParams, out var parameterList);
            cmd.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");

            IDbTransaction? transaction = null;
            // HasAnySafeGuardEntries has already ended its own read section, so this begins a new
            // one rather than nesting.
            this.BeginRead();

            try
            {
                // don't use parallel foreach here, because dbConnection is used
                foreach (var dossier in dossiers)
                {
                    parameterList["DossierType"].Value = (int)dossier.Type;
                    parameterList["DossierId"].Value = dossier.Id;

                    var count = connection.ExecuteScalar(cmd, transaction);
                    if (count > 0)
                    {
                        visibleDossiers.Add(dossier);
                    }
                }

                transaction?.Commit();

                return visibleDossiers;
            }
            catch (Exception exc)
            {
                DI.Resolve<NLog.ILogger>().Error(exc);
                transaction?.Rollback();

                throw;
            }
            finally
            {
                // EndRead runs on both the return and the throw path, so the read started above is
                // always closed.
                this.EndRead();
                cmd.Dispose();
            }
        }

        return dossiers;
    }

    /// <summary>
    /// Counts all rows for the user, including read-only ones, inside its own BeginRead/EndRead
    /// pair.
    /// </summary>
    private bool HasAnySafeGuardEntries(string userName, IRagDbConnection connection)
    {
        RagRequestParam[] rParams =
        {
            new("UserName", DbType.String, userName)
        };

        using var cmd = connection.CreateParametrizedCommand("Select count(Id) from SafeGuardMasterCache where UserName = :UserName", rParams);

        IDbTransaction? transaction = null;
        this.BeginRead();

        try
        {
            // Casts the scalar to int here, while the per-dossier check in RemoveLockedDossiers
            // compares it as returned.
            var count = (int)connection.ExecuteScalar(cmd, transaction);
            transaction?.Commit();

            return count > 0;
        }
        catch(Exception exc)
        {
            DI.Resolve<NLog.ILogger>().Error(exc);
            transaction?.Rollback();

            throw;
        }
        finally
        {
            this.EndRead();
        }
    }
}
