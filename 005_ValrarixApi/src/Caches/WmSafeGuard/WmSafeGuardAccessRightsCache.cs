/*
 * Mirrors the BenutzerZugriffsrechte table of the application database into a shared in-memory
 * table and uses that copy to decide whether a user may see a dossier. InitializeCacheTable drops
 * and recreates the table with its indices. LoadDataFromDb reads every source row, inserts the
 * rows in parallel chunks, and records the source row count as a baseline. HasAccessToDossier lets
 * the dossier's lawyer through directly and otherwise queries the cached table between BeginRead
 * and EndRead. RefreshChangedItemsWithinTimeFrame calls RefreshCache when rows changed within a
 * time window or when rows have disappeared from the source; loading and refreshing run only when
 * ILicenseInfo reports WmSafeguard as licensed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Api.Helpers;
using Valrarix.Api.Interfaces;
using Valrarix.Api.Types;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.Components.DataAccess;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Api.Caches.WmSafeGuard;

internal class WmSafeGuardAccessRightsCache : MemoryTableBaseCache<WmSafeGuardAccessRightDossierInfo>, IWmSafeGuardAccessRights, IWmSafeGuardAccessRightCacheAdmin
{
    private const string SafeGuardAccessRightsCacheTableName = "SafeGuardAccessRightCache";
    /// <summary>
    /// Source row count recorded after the last load. It is static, so all instances share it, and
    /// it stays 0 until a licensed load has run.
    /// </summary>
    private static long _lastDbRowCount;

    /// <summary>
    /// The dossier right a user must hold in CheckUserAccess once a dossier has any rows in the
    /// cache.
    /// </summary>
    internal static readonly Guid GuidSafeguardChangeDossierRight = Guid.Parse("{3D3C313D-1610-46F1-89D5-A39AF49C1856}");

    public override void ClearCacheTable()
    {
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        var dbConnection = dataAccess.GetNexusDbConnection(RagProduct.Aktenfinder, RagDbAliasType.MemoryShared);
        // Always empties the fixed cache table, not a table passed by name.
        dbConnection.ExecuteNonQuery("Delete from " + SafeGuardAccessRightsCacheTableName);
    }

    public override void LoadDataFromList(IEnumerable<WmSafeGuardAccessRightDossierInfo> entries)
    {
        // Entries come only from the database through LoadDataFromDb; loading from a list is
        // refused.
        throw new NotSupportedException();
    }

    public override string GetCacheTableName()
    {
        return SafeGuardAccessRightsCacheTableName;
    }

    public override void InitializeCacheTable(string tableName, bool withSearchIndices)
    {
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        var dbConnection = dataAccess.GetNexusDbConnection(RagProduct.Aktenfinder, RagDbAliasType.MemoryShared);

        // Dropping first means every call rebuilds the table from scratch with the requested index
        // set.
        var commandText = "DROP TABLE IF EXISTS " + tableName;
        dbConnection.ExecuteNonQuery(commandText);

        // Id is unique, so inserting the same source row twice fails.
        commandText = $"CREATE TABLE {tableName} (Id GUID NOT NULL, UserId GUID NOT NULL, DossierType INT NOT NULL, DossierId GUID NOT NULL, DossierRightId GUID NOT NULL); "
            + $"Create UNIQUE Index IX_{tableName}_Primary on {tableName} (Id); ";
        if (withSearchIndices)
        {
            // This unique index also rejects a second row granting the same right on the same
            // dossier to the same user; the failing insert is logged and rethrown.
            commandText +=
                $"Create UNIQUE Index IX_{tableName}_Search_UserDossierRight on {tableName} (UserId, DossierType, DossierId, DossierRightId); ";
            // Serves the dossier-only count in CheckUserAccess.
            commandText +=
                $"Create Index IX_{tableName}_Search_Dossier on {tableName} (DossierType, DossierId); ";
        }

        dbConnection.ExecuteNonQuery(commandText);
    }
        
    public override void LoadDataFromDb(string targetTableName)
    {
        if (DI.Resolve<ILicenseInfo>().LicensedWmSafeguard)
        {
            var safeGuardEntries = GetAllSafeGuardAccessEntries();
            WriteEntriesToCache(safeGuardEntries, targetTableName);
            // Counted after the write, so the baseline reflects the source at about load time;
            // rows deleted later make HasDbRowCountChanged true.
            _lastDbRowCount = GetCurrentDbRowCount(); 
        }
    }

    private static void WriteEntriesToCache(List<WmSafeGuardAccessRightDossierInfo> safeGuardEntries, string targetTableName)
    {
        // Rows are written in chunks of 250, each on its own connection, in parallel: 1,001
        // entries give five chunks, the last holding one row. An insert failure in any chunk
        // surfaces from Parallel.ForEach as an AggregateException.
        Parallel.ForEach(safeGuardEntries.Chunk(250), entries =>
        {
            using var dataAccess = DI.Resolve<IRagDataAccess>();
            using var connection = dataAccess.GetNexusDbConnection(RagProduct.Aktenfinder, RagDbAliasType.MemoryShared);
            InsertSafeGuardChunkToTable(targetTableName, connection, entries);
        });
    }

    private static void InsertSafeGuardChunkToTable(string targetTableName, IRagDbConnection connection, WmSafeGuardAccessRightDossierInfo[] items, IDbTransaction transaction = null)
    {
        RagRequestParam[] parameters =
        {
            new RagRequestParam("Id", DbType.Guid, null),
            new RagRequestParam("UserId", DbType.Guid, null),
            new RagRequestParam("DossierType", DbType.Int32, null),
            new RagRequestParam("DossierId", DbType.Guid, null),
            new RagRequestParam("DossierRightId", DbType.Guid, null),
        };

        var commandText =
            "insert into " + targetTableName + " (Id, UserId, DossierType, DossierId, DossierRightId) " +
            "Values(:Id, :UserId, :DossierType, :DossierId, :DossierRightId)";

        // The command is prepared once and reused for every row of the chunk; only the parameter
        // values change from row to row.
        using var command = connection.CreateParametrizedCommand(commandText, parameters, out var parameterList);
        command.Prepare();

        try
        {
            // Rows go in one at a time; a failure is logged and rethrown, so the remaining rows of
            // the chunk are not written.
            foreach (var item in items)
            {
                FillParameterList(parameterList, item);
                connection.ExecuteNonQuery(command, transaction);
            }
        }
        catch (Exception e)
        {
            DI.Resolve<ILogger>().Log(LogLevel.Error, e);
            throw;
        }
    }

    private static void FillParameterList(IRagCommandParameterList parameterList, WmSafeGuardAccessRightDossierInfo item)
    {
        // These keys must match the names in the parameter array of InsertSafeGuardChunkToTable.
        parameterList["Id"].Value = item.Id;
        parameterList["UserId"].Value = item.UserId;
        parameterList["DossierType"].Value = item.DossierType;
        parameterList["DossierId"].Value = item.DossierId;
        parameterList["DossierRightId"].Value = item.DossierRightId;
    }

    private static List<WmSafeGuardAccessRightDossierInfo> GetAllSafeGuardAccessEntries()
    {
        var accessRights = new List<WmSafeGuardAccessRightDossierInfo>();

        using (var dataAccess = DI.Resolve<IRagDataAccess>())
        {
            // Without an Aktenfinder context the list stays empty, so the cache ends up with no
            // rows.
            if (dataAccess.ContextExists(RagProduct.Aktenfinder))
            {
                var dbConnection = dataAccess.GetNexusDbConnection(RagProduct.Aktenfinder, RagDbAliasType.AppDb);

                var command = CreateDbCommandAllSafeGuardAccessEntries(dbConnection);
                // Reading every row can take long, so the timeout comes from the long-running
                // command setting.
                command.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");
                IDbTransaction transaction = null;
                try
                {
                    using var dataTable = dbConnection.LoadDataTable(command, transaction);
                    transaction?.Commit();
                    accessRights.AddRange(DataTableService.MapDataTableToSafeGuardAccessEntries(dataTable));
                }
                catch (Exception e)
                {
                    DI.Resolve<ILogger>().Error(e);
                    transaction?.Rollback();
                    throw;
                }
            }

            return accessRights;
        }
    }

    private static IDbCommand CreateDbCommandAllSafeGuardAccessEntries(IRagDbConnection connection)
    {
        // The column aliases match the cache table's column names.
        var command =
            connection.CreateCommand(
                "SELECT AutoRel as Id, UOID as UserId, RGUID as DossierRightId, MasterArt as DossierType, MasterLink as DossierId " +
                "from BenutzerZugriffsrechte");
        return command;
    }

    public bool HasAccessToDossier(Dossier dossier, User user)
    {
        // The dossier's lawyer is granted access without touching the cache.
        var hasAccess = dossier.Lawyer == user.Username;

        if (!hasAccess)
        {
            hasAccess = CheckUserAccess(dossier, user);
        }

        return hasAccess;
    }

    /// <summary>
    /// A dossier with no rows in the cache is open to everyone. Once any row exists for it, only a
    /// user holding GuidSafeguardChangeDossierRight on it passes: if rows exist only for users A
    /// and B, A gets in when A's row carries that right, and user C is kept out.
    /// </summary>
    private bool CheckUserAccess(Dossier dossier, User user)
    {
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        using var dbConnection = dataAccess.GetNexusDbConnection(RagProduct.Aktenfinder, RagDbAliasType.MemoryShared);        
        using var command = dbConnection.CreateParametrizedCommand("Select count (DossierId) from SafeGuardAccessRightCache " +
                                                             "where DossierType = :DossierType and DossierId = :DossierId",
            [
                new RagRequestParam("DossierType", DbType.Int32, dossier.MasterArt),
                new RagRequestParam("DossierId", DbType.Guid, dossier.Id)
            ]);
        using var commandUserPart = dbConnection.CreateParametrizedCommand("Select count (DossierId) from SafeGuardAccessRightCache " +
                                                                   "where UserId = :UserId and DossierType = :DossierType and DossierId = :DossierId and DossierRightId = :DossierRightId",
            [
                new RagRequestParam("UserId", DbType.Guid, user.Id),
                new RagRequestParam("DossierType", DbType.Int32, dossier.MasterArt),
                new RagRequestParam("DossierId", DbType.Guid, dossier.Id),
                new RagRequestParam("DossierRightId", DbType.Guid, GuidSafeguardChangeDossierRight)
            ]);

        IDbTransaction transaction = null;
        // BeginRead is matched by EndRead in finally, so the read is released even when a query
        // throws.
        BeginRead();
        try
        {
            var count = dbConnection.ExecuteScalar(command, transaction);
            // The per-user query runs only when the dossier has rows, so open dossiers cost a
            // single query.
            var result = count == 0;
            if (!result)
            {
                result = dbConnection.ExecuteScalar(commandUserPart, transaction) > 0;
            }

            transaction?.Commit();
            return result;
        }
        catch (Exception e)
        {
            DI.Resolve<ILogger>().Error(e);
            transaction?.Rollback();
            throw;
        }
        finally
        {
            EndRead();
        }
    }

    public void RefreshChangedItemsWithinTimeFrame(DateTime from, DateTime to)
    {
        if (DI.Resolve<ILicenseInfo>().LicensedWmSafeguard)
        {
            var changedItems = GetChangedItemsWithinTimeFrame(from, to);
            // Deleted source rows cannot be found by their LastChangeDate, so a drop in the row
            // count is checked as well.
            if (changedItems.Any() || HasDbRowCountChanged())
            {
                RefreshCache();
            }
        }
    }

    private static bool HasDbRowCountChanged()
    {
        // True only when the source now has fewer rows than at the last load; a higher count alone
        // gives false.
        return _lastDbRowCount > GetCurrentDbRowCount();
    }

    private static long GetCurrentDbRowCount()
    {
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        using var dbConnection = dataAccess.GetNexusDbConnection(RagProduct.Aktenfinder, RagDbAliasType.AppDb);        
        var command = dbConnection.CreateCommand("Select count(Autorel) from BenutzerZugriffsrechte");
        IDbTransaction transaction = null;
        try
        {
            var count = dbConnection.ExecuteScalar(command, transaction);
            transaction?.Commit();
            return count;
        }
        catch (Exception e)
        {
            DI.Resolve<ILogger>().Error(e);
            transaction?.Rollback();
            throw;
        }
    }

    private static IEnumerable<WmSafeGuardAccessRightDossierInfo> GetChangedItemsWithinTimeFrame(DateTime from, DateTime to)
    {
        var safeGuardDossierInfos = new List<WmSafeGuardAccessRightDossierInfo>();
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        var dbConnection = dataAccess.GetNexusDbConnection(RagProduct.Aktenfinder, RagDbAliasType.AppDb);
        // Both bounds of the time window are inclusive.
        var command = dbConnection.CreateParametrizedCommand("SELECT AutoRel as Id, UOID as UserId, RGUID as DossierRightId, MasterArt as DossierType, MasterLink as DossierId " +
                                                             "from BenutzerZugriffsrechte where LastChangeDate >= :fromDT and LastChangeDate <= :toDT",
            [
                new RagRequestParam("fromDT", DbType.DateTime, from),
                new RagRequestParam("toDT", DbType.DateTime, to)
            ]);
        IDbTransaction transaction = null;
        try
        {
            using var dataTable = dbConnection.LoadDataTable(command, transaction);
            transaction?.Commit();
            safeGuardDossierInfos.AddRange(DataTableService.MapDataTableToSafeGuardAccessEntries(dataTable));
        }
        catch (Exception e)
        {
            DI.Resolve<ILogger>().Error(e);
            transaction?.Rollback();
            throw;
        }

        return safeGuardDossierInfos;
    }
}
