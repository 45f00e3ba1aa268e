/*
 * Keeps a copy of active dossier rows from the source databases in a shared in-memory table and
 * answers dossier lookups and searches from it. Initialization drops and recreates the table in
 * InitializeCacheTable. LoadAllDossiers then reads each licensed dossier type in parallel and
 * inserts it in chunks of 250 over separate connections. Later changes are found through
 * GetChangedDossiersWithinTimeFrame and applied one at a time by UpdateDossier, which deletes or
 * reloads a single entry. Lookups by id and reference number pass their values as parameters,
 * while free-text searches escape the input and embed it in LIKE patterns; a shared stopwatch
 * times initialization from table creation to the end of loading.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Api.Aktenfinder.SearchDossierByMail;
using Valrarix.Api.Helpers;
using Valrarix.Api.Interfaces;
using Valrarix.Api.Models.Dossiers.v1._0;
using Valrarix.Api.Types;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.Components.DataAccess;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using Valrarix.DataTransfer.Enums;
using Valrarix.DataTransfer.Models;
using Valrarix.GlobalConstants;

namespace Valrarix.Api.Caches;

/// <summary>
/// Serves both cache interfaces from the single table named by DossierCacheTableName. The entry
/// points handle an uninitialized cache differently: lookups by id throw, UpdateDossier silently
/// does nothing, and GetRefNumbersForDossierIds calls Init itself.
/// </summary>
internal class DossierCache : MemoryTableBaseCache<Dossier>, IDossierCacheAdmin, IDossierCache
{
    /// <summary>
    /// Decides whether notary reference numbers are also searched with their prefix removed, and
    /// performs that removal; both reference-number searches use it.
    /// </summary>
    private readonly NotaryPrefixService _notaryPrefixService = new();
    /// <summary>
    /// Timer for cache initialization: started in InitializeCacheTable and stopped and logged at
    /// the end of LoadAllDossiers. It is started without Reset, so a repeated initialization on the
    /// same instance reports the accumulated time.
    /// </summary>
    private readonly Stopwatch _stopwatch = new();

    # region Private Constants

    private const string DossierCacheTableName = "DossierCache";
    /// <summary>
    /// Id alone is not unique, because the primary index is on (Id, DossierType), so both
    /// parameters are needed to address one entry.
    /// </summary>
    private const string SearchDossierByIdAndType = "Select * from DossierCache where Id = :Id and DossierType = :DossierType";

    #endregion Private Constants

    # region Private Static Fields

    /// <summary>
    /// Builds the regular expression that post-filters reference-number matches; it is shared by
    /// all instances and parallel workers.
    /// </summary>
    private static readonly RegexHelper RegexHelper = new();

    /// <summary>
    /// Read once per type; when true, each source load first runs a COUNT(*) query so the start log
    /// carries the expected row count, otherwise -1 is logged.
    /// </summary>
    private static readonly bool AdvancedCacheLogging = AppSettingsReader.GetBoolValue("Caches:AdvancedLogging");

    #endregion Private Static Fields

    # region MemoryTableBaseCache Overrides

    public override string GetCacheTableName() => DossierCacheTableName;

    /// <summary>
    /// Replaces the table outright: any existing table of that name is dropped before the new
    /// schema and indices are created, so previously cached rows are gone until loading finishes.
    /// The stopwatch starts here and is read at the end of LoadAllDossiers.
    /// </summary>
    public override void InitializeCacheTable(string tableName, bool withSearchIndices)
    {
        _stopwatch.Start();
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        using var dbConnection = dataAccess.GetNexusDbConnection(RagProduct.WinMacs, RagDbAliasType.MemoryShared);
        var commandText = $"DROP TABLE IF EXISTS {tableName}";
        dbConnection.ExecuteNonQuery(commandText);

        // Column widths limit what can be cached, e.g. ReferenceNumber holds up to 30 characters
        // and Lawyer and Clerk up to 5. DossierCaseSearch holds the trimmed, uppercased copy of
        // DossierCase written by FillParameterList.
        commandText = $"CREATE TABLE {tableName} " +
                      $"(Id GUID NOT NULL, DossierType INT NOT NULL, ReferenceNumber VARCHAR(30) NOT NULL, NotaryPrefix VARCHAR(1), " +
                      $"DossierCase VARCHAR(100) NOT NULL, DossierCaseSearch VARCHAR(100) NOT NULL, Cause VARCHAR(100) NOT NULL, " +
                      $"Lawyer VARCHAR(5) NOT NULL, Clerk VARCHAR(5) NOT NULL); ";
        // The unique index allows one row per (Id, DossierType) pair, so the same Id may appear
        // once for each dossier type; RefreshDossier deletes that pair before reinserting.
        commandText += $"Create UNIQUE Index IX_{tableName}_Primary on {tableName} (Id, DossierType); ";

        // These indices back the ReferenceNumber and DossierCaseSearch filters used by the query
        // methods; IGNORE CASE makes their comparisons case-insensitive.
        if (withSearchIndices)
        {
            commandText += $"Create Index IX_{tableName}_Search_ReferenceNumber on {tableName} (ReferenceNumber IGNORE CASE); " +
                          $"Create Index IX_{tableName}_Search_DossierCase on {tableName} (DossierCaseSearch IGNORE CASE);";
        }

        // All statements go to the database as one batch separated by semicolons.
        dbConnection.ExecuteNonQuery(commandText);
    }

    public override void ClearCacheTable()
    {
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        using var dbConnection = dataAccess.GetNexusDbConnection(RagProduct.WinMacs, RagDbAliasType.MemoryShared);
        // Removes the rows but keeps the table and its indices; the table name is fixed here
        // instead of coming from GetCacheTableName.
        dbConnection.ExecuteNonQuery("Delete from DossierCache");
    }

    public override void LoadDataFromDb(string targetTableName)
    {
        // Reads every active dossier of each licensed type from its source database into
        // targetTableName.
        LoadAllDossiers(targetTableName);
    }

    public override void LoadDataFromList(IEnumerable<Dossier> entries)
    {
        // Writes into the fixed DossierCache table; unlike LoadDataFromDb, this path takes no
        // target-table parameter.
        WriteEntriesToCache(entries, DossierCacheTableName);
    }

    private static void WriteEntriesToCache(IEnumerable<Dossier> entries, string targetTableName)
    {
        // Splits the entries into chunks of 250 and inserts the chunks concurrently, e.g. 1,000
        // dossiers give 4 chunks. Insert order across chunks is unspecified, and queries that need
        // an order sort by DossierCaseSearch. An empty sequence yields no chunks and opens no
        // connections.
        Parallel.ForEach(entries.Chunk(250), dossiers =>
        {
            // Create new conn for parallel execution
            using var dataAccess = DI.Resolve<IRagDataAccess>();
            // Each worker owns its data access object and connection for one chunk, and both are
            // disposed when that chunk finishes.
            using var dbConnectionInner = dataAccess.GetNexusDbConnection(RagProduct.WinMacs, RagDbAliasType.MemoryShared);

            InsertDossierChunkToTable(targetTableName, dbConnectionInner, dossiers);
        });
    }

    /// <summary>
    /// Inserts each dossier with one prepared command whose parameters are refilled for every row.
    /// Without a transaction each row stands alone, so rows inserted before a failure remain.
    /// RefreshDossier passes a transaction so that its insert forms one unit with the preceding
    /// delete.
    /// </summary>
    private static void InsertDossierChunkToTable(string targetTableName, IRagDbConnection connection, IEnumerable<Dossier> dossiers, IDbTransaction transaction = null)
    {
        // Parameter names must match the :Name placeholders below and the keys used in
        // FillParameterList; their order here need not follow the table definition.
        var cols = new[]
        {
            new RagRequestParam("Id", DbType.Guid),
            new RagRequestParam("DossierType", DbType.Int32),
            new RagRequestParam("ReferenceNumber", DbType.String),
            new RagRequestParam("NotaryPrefix", DbType.String),
            new RagRequestParam("Cause", DbType.String),
            new RagRequestParam("DossierCase", DbType.String),
            new RagRequestParam("DossierCaseSearch", DbType.String),
            new RagRequestParam("Lawyer", DbType.String),
            new RagRequestParam("Clerk", DbType.String)
        };
        var commandText = $"insert into {targetTableName} (Id, DossierType, ReferenceNumber, NotaryPrefix, Cause, DossierCase, DossierCaseSearch, " +
                          $"Lawyer, Clerk) Values(:Id, :DossierType, :ReferenceNumber, :NotaryPrefix, :Cause, :DossierCase, :DossierCaseSearch, " +
                          $":Lawyer, :Clerk)";

        // The command is created and prepared once so that every row in the chunk can reuse it;
        // parameterList exposes the parameter objects bound to it.
        using var insertCommand = connection.CreateParametrizedCommand(commandText, cols, out var parameterList);
        insertCommand.Prepare();
        try
        {
            foreach (var item in dossiers)
            {
                FillParameterList(parameterList, item);
                connection.ExecuteNonQuery(insertCommand, transaction);
            }
        }
        catch (Exception e)
        {
            // The error is logged and rethrown; inside Parallel.ForEach it reaches the caller
            // wrapped in an AggregateException.
            DI.Resolve<ILogger>().Log(LogLevel.Error, e);
            throw;
        }
    }

    /// <summary>
    /// Maps one model to the insert parameters. ReferenceNumber and NotaryPrefix are trimmed, and
    /// DossierCaseSearch gets the trimmed, uppercased case text, e.g. ' Abc def ' becomes 'ABC
    /// DEF', which is why searches uppercase their input. ReferenceNumber and Case are
    /// dereferenced, so a null in either throws, while a null NotaryPrefix is stored as null.
    /// </summary>
    private static void FillParameterList(IRagCommandParameterList parameterList, Dossier item)
    {
        parameterList["Id"].Value = item.Id;
        parameterList["DossierType"].Value = (int)item.Type;
        parameterList["ReferenceNumber"].Value = item.ReferenceNumber.Trim();
        parameterList["NotaryPrefix"].Value = item.NotaryPrefix?.Trim();
        parameterList["Cause"].Value = item.Cause;
        parameterList["DossierCase"].Value = item.Case;
        parameterList["DossierCaseSearch"].Value = item.Case.Trim().ToUpper();
        parameterList["Lawyer"].Value = item.Lawyer;
        parameterList["Clerk"].Value = item.Clerk;
    }

    #endregion MemoryTableBaseCache Overrides

    #region Load DossierCache Entries

    /// <summary>
    /// Each dossier type is loaded only if its license flag is set and the matching database
    /// context exists. Lawyer and notary both use RagProduct.WinMacs, and insolvency uses
    /// RagProduct.InsoMacs.
    /// </summary>
    private void LoadAllDossiers(string targetTableName)
    {
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        var licenseInfo = DI.Resolve<ILicenseInfo>();

        var searchLawyer = licenseInfo.LicensedWinMacsLawyerDossiers && dataAccess.ContextExists(RagProduct.WinMacs);
        var searchNotary = licenseInfo.LicensedWinMacsNotaryDossiers && dataAccess.ContextExists(RagProduct.WinMacs);
        var searchInsolvency = licenseInfo.LicensedInsoMacs && dataAccess.ContextExists(RagProduct.InsoMacs);

        // The three types load concurrently into the same table, and a type that is not loaded
        // passes an empty collection, which writes nothing. If any branch throws, Parallel.Invoke
        // rethrows after all branches end, and the stopwatch is then neither stopped nor logged.
        Parallel.Invoke(
            () => WriteEntriesToCache(searchLawyer ? GetAllDossiersForType(DossierType.Lawyer, RagProduct.WinMacs) : [], targetTableName),
            () => WriteEntriesToCache(searchNotary ? GetAllDossiersForType(DossierType.Notary, RagProduct.WinMacs) : [], targetTableName),
            () => WriteEntriesToCache(searchInsolvency ? GetAllDossiersForType(DossierType.Insolvency, RagProduct.InsoMacs) : [], targetTableName));

        // Stops the timer started in InitializeCacheTable, so the logged time covers table
        // creation and all three loads.
        _stopwatch.Stop();
        CacheLoggingHelper.LogElapsedTimeCacheInit(DossierCacheTableName, _stopwatch.ElapsedMilliseconds);
    }

    /// <summary>
    /// Loads all active dossiers of one type into a single DataTable before converting them, so the
    /// whole result set is in memory at once. Errors are logged and rethrown to LoadAllDossiers.
    /// </summary>
    private static List<Dossier> GetAllDossiersForType(DossierType type, RagProduct product)
    {
        var tempResultList = new List<Dossier>();
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        using var dbConnection = dataAccess.GetNexusDbConnection(product);
        var selectDossiersCommand = CreateDbCommandAllDossiers(dbConnection, type);
        // Full-table reads use the configured long-running timeout instead of the connection's
        // default.
        selectDossiersCommand.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");
        // No transaction is opened here, so the Commit and Rollback calls below do nothing while
        // this stays null.
        IDbTransaction transaction = null;
        try
        {
            // With advanced logging off, -1 is passed to the start log instead of a row count.
            var rowCount = AdvancedCacheLogging ? GetAllDossiersRowCount(dbConnection, type) : -1;
            CacheLoggingHelper.LogCacheInit(DossierCacheTableName, rowCount, product, type);
            using var initTable = dbConnection.LoadDataTable(selectDossiersCommand, transaction);
            transaction?.Commit();
            // After the load, rowCount is overwritten with the number of rows actually read, and
            // the progress logs report that number.
            rowCount = initTable.Rows.Count;
            CacheLoggingHelper.LogCacheDbProgress(DossierCacheTableName, rowCount, product, type);
            // The type is passed along because the projected rows from CreateDbCommandAllDossiers
            // carry no type column.
            tempResultList.AddRange(DataTableService.DataTableToDossiers(initTable, type));
            CacheLoggingHelper.LogCacheDbRowsToModelProgress(DossierCacheTableName, rowCount, product, type);
        }
        catch (Exception e)
        {
            DI.Resolve<ILogger>().Error(e);
            transaction?.Rollback();
            throw;
        }

        return tempResultList;
    }

    /// <summary>
    /// Builds the full-table select for one type, taking the table and id column names from
    /// DossierDatabaseHelpers. Coalesce turns nulls into empty strings, and the two text columns
    /// are cast to nvarchar(100) to fit the 100-character cache columns. Only rows with StatusKz =
    /// 0 are read.
    /// </summary>
    private static IDbCommand CreateDbCommandAllDossiers(IRagDbConnection connection, DossierType type)
    {
        var tableName = DossierDatabaseHelpers.GetTableNameForDossier(type);
        var autoIdColumn = DossierDatabaseHelpers.GetColumnNameForDossier(type);
        var notaryPrefixSelect = string.Empty;
        // NotariatNr is selected only for notary dossiers, and only when NotaryPrefixCache
        // requires prefixes in the model; otherwise the column is absent from the result.
        if (type == DossierType.Notary && NotaryPrefixCache.MustAddNotaryPrefixesToModel())
        {
            notaryPrefixSelect = $", Coalesce(NotariatNr, '') as NotariatNr";
        }
        var selectDossiersCommand = connection.CreateCommand($"SELECT AutoRel, Coalesce({autoIdColumn},'') as {autoIdColumn}{notaryPrefixSelect}, " +
                                                             $"cast(Coalesce(Sache,'') as nvarchar(100)) as Sache, cast(Coalesce(wegen,'') as nvarchar(100)) as wegen, " +
                                                             $"SBRA as Lawyer, SBintern as Clerk FROM {tableName} where StatusKz = 0");
        return selectDossiersCommand;
    }


    /// <summary>
    /// Counts the same active rows that the full load reads; it is called only when advanced
    /// logging is on.
    /// </summary>
    private static long GetAllDossiersRowCount(IRagDbConnection connection, DossierType type)
    {
        var tableName = DossierDatabaseHelpers.GetTableNameForDossier(type);
        using var command = connection.CreateCommand($"SELECT COUNT(*) FROM {tableName} WHERE StatusKz = 0");
        command.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");
        try
        {
            return connection.ExecuteScalar(command);
        }
        catch (Exception e)
        {
            DI.Resolve<ILogger>().Error(e, "Error getting row count of DossierCache entries.");
            throw;
        }
    }

    #endregion Load DossierCache Entries

    #region Get changed dossiers within timeframe
    /// <summary>
    /// Uses the same projection as CreateDbCommandAllDossiers, narrowed to one AutoRel, so the
    /// result can go through the same DataTableToDossiers conversion; change the two queries
    /// together. A dossier whose StatusKz is not 0 yields no row.
    /// </summary>
    private static IDbCommand CreateDbCommandOneDossiers(IRagDbConnection connection, DossierType type, Guid dossierId)
    {
        var tableName = DossierDatabaseHelpers.GetTableNameForDossier(type);
        var autoIdColumn = DossierDatabaseHelpers.GetColumnNameForDossier(type);

        var notaryPrefixSelect = string.Empty;
        if (type == DossierType.Notary && NotaryPrefixCache.MustAddNotaryPrefixesToModel())
        {
            notaryPrefixSelect = $", Coalesce(NotariatNr, '') as NotariatNr";
        }

        var selectDossiersCommand = connection.CreateParametrizedCommand($"SELECT AutoRel, Coalesce({autoIdColumn},'') as {autoIdColumn}{notaryPrefixSelect}, " +
                                                                         $"cast(Coalesce(Sache,'') as nvarchar(100)) as Sache, cast(Coalesce(wegen,'') as nvarchar(100)) as wegen, " +
                                                                         $"SBRA as Lawyer, SBintern as Clerk FROM {tableName} where StatusKz = 0 and AutoRel = :Id", new RagRequestParam("Id", DbType.Guid, dossierId));
        return selectDossiersCommand;
    }

    /// <summary>
    /// Applies one change notice: nothing happens before the cache is initialized, a Delete removes
    /// the entry, and every other operation reloads it from the source.
    /// </summary>
    public void UpdateDossier(ChangedDossierInfo info)
    {
        if (IsInitialized)
        {
            if (info.Operation == CacheUpdateOperation.Delete)
            {
                DeleteDossier(info.DossierId, info.DossierType);
            }
            else
            {
                RefreshDossier(info.DossierId, info.DossierType);
            }
        }
    }

    /// <summary>
    /// Collects the ids of changed dossiers of the requested types from their source databases, one
    /// parallel branch per type. The window excludes from and includes to, so consecutive windows
    /// such as (t0, t1] and (t1, t2] never report the same change twice. A type whose flag is false
    /// is skipped.
    /// </summary>
    public IEnumerable<ChangedDossierInfo> GetChangedDossiersWithinTimeFrame(DateTime from, DateTime to, bool checkLawyerDossiers,
                                                                             bool checkNotaryDossiers, bool checkInsolvencyDossiers)
    {
        // A ConcurrentBag is used because up to three branches add at once; the order of the
        // returned items is unspecified.
        var changedDossiers = new ConcurrentBag<ChangedDossierInfo>();

        Parallel.Invoke(
            () =>
            {
                if (checkLawyerDossiers)
                {
                    GatherChangedDossiers(changedDossiers, DossierType.Lawyer, from, to);
                }
            },
            () =>
            {
                if (checkNotaryDossiers)
                {
                    GatherChangedDossiers(changedDossiers, DossierType.Notary, from, to);
                }
            },
            () =>
            {
                if (checkInsolvencyDossiers)
                {
                    GatherChangedDossiers(changedDossiers, DossierType.Insolvency, from, to);
                }
            });
        return changedDossiers;
    }

    /// <summary>
    /// Reads every row of the type's table whose last-change date falls in the window, including
    /// rows with a non-zero StatusKz, and maps each StatusKz to a cache operation. Errors are
    /// logged and not rethrown, so a failing type contributes nothing while the other types'
    /// results are still returned.
    /// </summary>
    private static void GatherChangedDossiers(ConcurrentBag<ChangedDossierInfo> changedDossiers, DossierType type, DateTime from, DateTime to)
    {
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        var context = DossierTypeHelper.ContextForDossierType(type);
        // Each type is read from the database context that DossierTypeHelper assigns to it.
        using var dbConnection = dataAccess.GetNexusDbConnection(context);
        using var command = GetDbCommandChangedDossiers(dbConnection, type, from, to);
        command.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");
        IDbTransaction transaction = null;
        try
        {
            var initTable = dbConnection.LoadDataTable(command, transaction);
            transaction?.Commit();
            foreach (DataRow row in initTable.Rows)
            {
                // Columns are read by name, so the select in GetDbCommandChangedDossiers must keep
                // AutoRel and the StatusKz column; StatusKz is read as a byte.
                changedDossiers.Add(new ChangedDossierInfo(row.Field<Guid>("AutoRel"), type, row.Field<byte>(Column.StatusKz).GetOperationForStatusKz()));
            }
        }
        catch (Exception e)
        {
            DI.Resolve<ILogger>().Error(e);
            transaction?.Rollback();
        }
    }

    /// <summary>
    /// The line breaks and spaces inside the SQL text only affect layout; the window bounds are
    /// passed as DateTime parameters.
    /// </summary>
    private static IDbCommand GetDbCommandChangedDossiers(IRagDbConnection connection, DossierType type, DateTime from, DateTime to)
    {
        var selectDossiersCommand =
            connection.CreateParametrizedCommand($"SELECT AutoRel, {Column.StatusKz} \r\n                   FROM {type.GetTableNameForDossier()} \r\n                   WHERE {Column.LastChangeDate} > :FromTime AND {Column.LastChangeDate} <= :ToTime",
                                                 new RagRequestParam("FromTime", DbType.DateTime, from), new RagRequestParam("ToTime", DbType.DateTime, to));

        return selectDossiersCommand;
    }

    /// <summary>
    /// Fetches the current source row for one dossier; the caller owns and disposes the returned
    /// DataTable. Errors are logged and rethrown.
    /// </summary>
    private static DataTable LoadDossier(Guid dossierId, DossierType type)
    {
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        var context = type.ContextForDossierType();
        using var dbConnection = dataAccess.GetNexusDbConnection(context);
        using var selectDossiersCommand = CreateDbCommandOneDossiers(dbConnection, type, dossierId);
        selectDossiersCommand.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");
        IDbTransaction transaction = null;
        try
        {
            var initTable = dbConnection.LoadDataTable(selectDossiersCommand, transaction);
            transaction?.Commit();
            return initTable;
        }
        catch (Exception e)
        {
            DI.Resolve<ILogger>().Error(e);
            transaction?.Rollback();
            throw;
        }
    }

    #endregion Get changed dossiers within timeframe

    #region Refresh cache entries

    /// <summary>
    /// Reloads one entry. The source row is read first, and only when exactly one row comes back is
    /// the old cache entry deleted and the new one inserted in one transaction, so a failure rolls
    /// back both. With zero rows, e.g. for a dossier whose StatusKz is no longer 0, the cache entry
    /// is left unchanged.
    /// </summary>
    private void RefreshDossier(Guid dossierId, DossierType type)
    {
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        // This cache connection carries the delete and insert below; LoadDossier opens its own
        // connection to the source database.
        using var dbConnection = dataAccess.GetNexusDbConnection(RagProduct.WinMacs, RagDbAliasType.MemoryShared);
        BeginRead();
        try
        {
            using var dt = LoadDossier(dossierId, type);
            if (dt.Rows.Count == 1)
            {
                var dossiers = DataTableService.DataTableToDossiers(dt, type);
                // The transaction covers only the cache connection; the source read above has
                // already finished.
                using var transaction = dbConnection.BeginTransaction();
                try
                {
                    // The delete comes first so that the insert does not collide with the unique
                    // (Id, DossierType) index.
                    DeleteDossierEntry(dossierId, type, dbConnection, transaction);
                    InsertDossierChunkToTable(CacheTableName, dbConnection, dossiers, transaction);
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    DI.Resolve<ILogger>().Error(e);
                    transaction.Rollback();
                    throw;
                }
            }
        }
        finally
        {
            EndRead();
        }
    }

    /// <summary>
    /// Removes the entry for one (Id, type) pair. No transaction is opened here, so the delete runs
    /// on its own and the Commit and Rollback calls do nothing.
    /// </summary>
    private void DeleteDossier(Guid dossierId, DossierType type)
    {
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        var dbConnection = dataAccess.GetNexusDbConnection(RagProduct.WinMacs, RagDbAliasType.MemoryShared);
        IDbTransaction transaction = null;
        BeginRead();
        try
        {
            DeleteDossierEntry(dossierId, type, dbConnection, transaction);
            transaction?.Commit();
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

    /// <summary>
    /// Deletes by both Id and DossierType, matching the unique index, so the same Id cached under
    /// another type is left alone; the delete runs inside the given transaction when one is passed.
    /// </summary>
    private void DeleteDossierEntry(Guid dossierId, DossierType type, IRagDbConnection connection, IDbTransaction transaction = null)
    {
        using var deleteCommand = connection.CreateParametrizedCommand($"Delete from {GetCacheTableName()} where Id = :Id and DossierType = :DossierType",
                                                                       new RagRequestParam("Id", DbType.Guid, dossierId),
                                                                       new RagRequestParam("DossierType", DbType.Int32, (int)type));
        connection.ExecuteNonQuery(deleteCommand, transaction);
    }

    #endregion Refresh cache entries

    #region Query cache by dossier ids

    /// <summary>
    /// Resolves mail search hits to cached dossiers. One prepared select is run again for each hit
    /// inside a snapshot transaction, so all lookups see the same table state. Hits without a cache
    /// entry are logged as warnings and skipped, so the result can be shorter than items. Its order
    /// follows items, and each found dossier takes the link type of its hit.
    /// </summary>
    public IEnumerable<Dossier> GetDossiersForMailCacheHits(List<SearchDossierByMailItem> items)
    {
        if (!IsInitialized)
        {
            throw new InvalidOperationException("Dossiercache is not initialized.");
        }

        var result = new List<Dossier>();
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        using var dbConnection = dataAccess.GetNexusDbConnection(RagProduct.WinMacs, RagDbAliasType.MemoryShared);

        var requestParams = new[] { new RagRequestParam("Id", DbType.Guid), new RagRequestParam("DossierType", DbType.Int32) };

        using var selectDossiersCommand = dbConnection.CreateParametrizedCommand(SearchDossierByIdAndType, requestParams, out var parameterList);
        selectDossiersCommand.Prepare();
        // The transaction is assigned to the command below before any lookup runs;
        // GetCachedDossier itself passes no transaction.
        using var transaction = dbConnection.BeginTransaction(IsolationLevel.Snapshot);
        BeginRead();
        try
        {
            selectDossiersCommand.Transaction = transaction;
            foreach (var cacheHit in items)
            {
                var selectedDossier = GetCachedDossier(cacheHit.DossierId, cacheHit.DossierType, dbConnection, selectDossiersCommand, parameterList);
                if (selectedDossier != null)
                {
                    selectedDossier.MailTableLinkType = cacheHit.LinkType;
                    result.Add(selectedDossier);
                }
                else
                {
                    DI.Resolve<ILogger>().Log(LogLevel.Warn,
                                              $"No chached Dossier for DossierId: " +
                                              $"{cacheHit.DossierId} DossierType: {cacheHit.DossierType} could be found in the DossierCache...");
                }
            }

            transaction.Commit();
            return result;
        }
        catch (Exception e)
        {
            DI.Resolve<ILogger>().Error(e);
            transaction.Rollback();
            throw;
        }
        finally
        {
            EndRead();
        }
    }

    #endregion Query cache by dossier ids

    #region Querying cache for user defined queries (e.g. search functionality)

    /// <summary>
    /// Looks up dossiers whose reference numbers match the given ones, limited to the types the
    /// user may see. It first tries an exact match, then an exact match of the prefix-free numbers
    /// among notary dossiers. Only if both find nothing does it run a pattern search per number.
    /// Every returned dossier is tagged ProposalProductReferenceNumber, and no accessible types or
    /// no numbers give an empty list.
    /// </summary>
    public List<Dossier> GetDossiersForRefNumbers(User user, IEnumerable<string> refNumbers)
    {
        if (user is null)
        {
            throw new ArgumentNullException(nameof(user));
        }

        ArgumentNullException.ThrowIfNull(refNumbers);

        var dossierResults = new List<Dossier>();
        // An empty set means the user may see no dossier type; the connection is still opened, but
        // no query runs.
        var accessibleDossierTypes = DossierUserRightsHelper.GetAccessibleDossierTypes(user);

        using var dataAccess = DI.Resolve<IRagDataAccess>();
        using var dbConnection = dataAccess.GetNexusDbConnection(RagProduct.WinMacs, RagDbAliasType.MemoryShared);

        if (accessibleDossierTypes.Any() && refNumbers.Any())
        {
            // Exact IN match against the stored ReferenceNumber; results from both exact lookups
            // collect in dossierResults.
            AddDossiersToResults(dbConnection, dossierResults, refNumbers, accessibleDossierTypes);
            // This is a second exact lookup using the numbers with their notary prefix removed. It
            // is restricted to notary dossiers, because only those carry a prefix, and runs only
            // when the user may see them.
            if (_notaryPrefixService.SearchNotaryPrefixRefNumbers() && accessibleDossierTypes.Contains(DossierType.Notary))
            {
                var refNumbersWOPrefix = _notaryPrefixService.RemoveNotaryPrefixFromRefNumbers(refNumbers);
                var dossierTypes = new HashSet<DossierType> { DossierType.Notary };
                AddDossiersToResults(dbConnection, dossierResults, refNumbersWOPrefix, dossierTypes);
            }

            // The pattern search runs only when neither exact lookup found anything, and its
            // result replaces the empty list.
            if (!dossierResults.Any())
            {
                dossierResults = GetDossiersForRefNumbersEstimate(refNumbers, accessibleDossierTypes);
            }
        }

        dossierResults = AddProposalReasonRefNumberToDossiers(dossierResults);

        return dossierResults;
    }

    /// <summary>
    /// Appends the rows of the accessible types whose ReferenceNumber equals one of refNumbers,
    /// ordered by DossierCaseSearch. The type filter lists the enum's integer values separated by
    /// commas, e.g. two accessible types give 'DossierType in (a,b)' with their numbers.
    /// </summary>
    private void AddDossiersToResults(IRagDbConnection connection,
                                      List<Dossier> dossierResults,
                                      IEnumerable<string> refNumbers,
                                      HashSet<DossierType> accessibleDossierTypes)
    {
        // {{0}} in the interpolated verbatim string yields a literal {0}, the placeholder that
        // GetParametrizedCommand receives together with refNumbers.
        string baseQuery = $"Select * from {DossierCacheTableName} where " +
                           $@"(DossierType in ({string.Join(",", accessibleDossierTypes.Select(x => (int)x).ToArray())})) " +
                           $@"and (ReferenceNumber in ({{0}})) ";
        var orderByClause = @"order by DossierCaseSearch";
        var query = baseQuery + orderByClause;
        using var command = connection.GetParametrizedCommand(query, refNumbers);
        IDbTransaction transaction = null;
        BeginRead();
        try
        {
            using var dt = connection.LoadDataTable(command, transaction);
            transaction?.Commit();
            dossierResults.AddRange(dt.Rows.Cast<DataRow>().Select(dr => DataRowToDossier(dr)));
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

    /// <summary>
    /// Fallback for reference numbers with no exact hit. Each number is searched in parallel on its
    /// own connection with a LIKE pattern, and the rows are then filtered with the regex from
    /// RegexHelper. A failure for one number is logged, and that number contributes nothing while
    /// the rest still run; the result order is unspecified.
    /// </summary>
    private List<Dossier> GetDossiersForRefNumbersEstimate(IEnumerable<string> refNumbers, HashSet<DossierType> accessibleDossierTypes)
    {
        var result = new ConcurrentBag<Dossier>();

        var baseQuery = $"Select * from {DossierCacheTableName} where " +
                        $@"(DossierType in ({string.Join(",", accessibleDossierTypes.Select(x => (int)x).ToArray())})) ";

        BeginRead();
        try
        {
            Parallel.ForEach(refNumbers, (refNumber) =>
            {
                //Retrieve query
                var regexStartingSeperator =
                    refNumber.Where(c => !char.IsDigit(c)).FirstOrDefault('/');
                var searchableParts = refNumber.Split(regexStartingSeperator);

                var query = baseQuery +
                            @"and (ReferenceNumber like '" + EscapeSqlLiteral(string.Join(regexStartingSeperator,
                                searchableParts.Select(x => @"%" + x + "%"))) + @"') " +
                            @"order by DossierCaseSearch";

                using var dataAccess = DI.Resolve<IRagDataAccess>();
                using var dbConnection = dataAccess.GetNexusDbConnection(RagProduct.WinMacs, RagDbAliasType.MemoryShared);
                using var command = dbConnection.CreateCommand(query);
                IDbTransaction transaction = null;

                try
                {
                    using var dt = dbConnection.LoadDataTable(command, transaction);
                    transaction?.Commit();

                    var regex = RegexHelper.GetRegexPatternForRefNumber(refNumber);

                    foreach (DataRow dr in dt.Rows)
                    {
                        var dossier = DataRowToDossier(dr);

                        // The LIKE pattern only narrows the candidates; a row is kept only if its
                        // ReferenceNumber also matches the regex built from the input.
                        if (Regex.Match(dossier.ReferenceNumber, regex.ToString()).Success)
                        {
                            result.Add(DataRowToDossier(dr));
                        }
                    }
                }
                catch (Exception e)
                {
                    DI.Resolve<ILogger>().Error(e);
                    transaction?.Rollback();
                }
            });
        }
        finally
        {
            EndRead();
        }

        return result.ToList();
    }

    /// <summary>
    /// Sets the link type on each dossier in place and returns the same list instance.
    /// </summary>
    private static List<Dossier> AddProposalReasonRefNumberToDossiers(List<Dossier> dossiers)
    {
        foreach (var dossier in dossiers)
        {
            dossier.MailTableLinkType = DossierMailTableLinkType.ProposalProductReferenceNumber;
        }

        return dossiers;
    }

    /// <summary>
    /// Free-text search over the cache for the user's accessible types, where the shape of the
    /// input picks the query. A '/' or any digit tries a case search ('./.') or a reference-number
    /// search (exactly one non-digit). Otherwise '@' hands off to the mail address search, spaces
    /// require every word in the case text, and anything else matches case or reference number by
    /// substring. Matches from the external reference number cache are appended.
    /// </summary>
    public List<Dossier> GetDossiersForQuery(User user, string toSearch)
    {
        if (user is null)
        {
            throw new ArgumentNullException(nameof(user));
        }

        var dossierResults = new List<Dossier>();
        var resultsWithProposalReasonRefNumber = new List<Dossier>();
        var accessibleDossierTypes = DossierUserRightsHelper.GetAccessibleDossierTypes(user);
        // Blank input or no accessible type skips all queries and returns an empty list.
        if (accessibleDossierTypes.Any() && !string.IsNullOrEmpty(toSearch.Trim()))
        {
            // The input is uppercased to compare with DossierCaseSearch, which is stored
            // uppercased; reference-number patterns use the same text.
            var normalizedToSearch = toSearch.Trim().ToUpper();
            // Set only when the substring search over both columns is chosen directly; it tells
            // LoadSearchQueryResults not to repeat that same search as a fallback.
            var isReferenceNumberOrCaseSearch = false;
            var isReferenceNumberSearch = false;
            var isCaseSearch = false;
            string baseQuery = $"Select * from {DossierCacheTableName} where (DossierType in ({string.Join(",", accessibleDossierTypes.Select(x => (int)x).ToArray())})) ";

            // Querystatement for reference number and case search
            var queryString = string.Empty;

            // Querystatement for reference number search without notary prefix
            var queryStringForRefNrWithoutNotaryPrefix = string.Empty;

            // When this branch sets neither flag, e.g. for '12/3/24' with two non-digits, the
            // input falls through to the branches below.
            if (toSearch.Contains('/') || toSearch.Any(char.IsDigit))
            {
                queryString = GetQueryForCaseOrReferenceNrSearch(toSearch, normalizedToSearch, baseQuery, out isReferenceNumberSearch, out isCaseSearch);

                if (_notaryPrefixService.SearchNotaryPrefixRefNumbers() && accessibleDossierTypes.Contains(DossierType.Notary))
                {
                    queryStringForRefNrWithoutNotaryPrefix = GetQueryForRefNrSearchWithoutNotaryPrefix(toSearch);
                }
            }

            // No case or ref nr search -> Emailaddress search or multipart search or fuzzysearch
            if (!isReferenceNumberSearch && !isCaseSearch)
            {
                // Input containing '@' is treated as mail address fragments separated by ';', e.g.
                // two parts give two fragments. That result is returned directly, without the
                // external reference number lookup or the proposal tagging.
                if (toSearch.Contains('@'))
                {
                    var addressFragments = new List<string>();
                    addressFragments.AddRange(toSearch.Split(';'));
                    return DI.Resolve<ISearchDossierByMailAddresses>().SearchDossiersForAddressFragments(user, addressFragments);
                }

                // With several words, every word must occur in DossierCaseSearch; reference
                // numbers are not searched on this path.
                if (normalizedToSearch.Contains(' '))
                {
                    queryString = GetQueryForCaseSearchApproximateMultiPart(normalizedToSearch, baseQuery);
                }
                //case and reference number search approximate 
                else
                {
                    isReferenceNumberOrCaseSearch = true;
                    queryString = GetQueryForCaseOrReferenceNumberApprox(baseQuery, normalizedToSearch);
                }
            }

            // When the chosen query finds no rows and was not already the two-column substring
            // search, LoadSearchQueryResults retries with that substring search.
            var dtResults = LoadSearchQueryResults(queryString, isReferenceNumberOrCaseSearch, baseQuery, normalizedToSearch);
            DataTable? dtResultsNotaryDossiers = null;
            // The prefix-free query exists only if the input had a '/' or digit, the user may see
            // notary dossiers, and exactly one non-digit remained after the prefix was removed.
            if (_notaryPrefixService.SearchNotaryPrefixRefNumbers() && !string.IsNullOrWhiteSpace(queryStringForRefNrWithoutNotaryPrefix))
            {
                //In case of notary ref numbers the prefix could get ignored by the user. This is solved by querying the ref number without the prefix.
                dtResultsNotaryDossiers = LoadNotaryDossierSearchQueryResults(queryStringForRefNrWithoutNotaryPrefix);
            }

            if (dtResults.Rows.Count > 0 || ((dtResultsNotaryDossiers?.Rows.Count) ?? 0) > 0)
            {
                // regex stays null unless this is a reference-number search; the && checks below
                // test isReferenceNumberSearch first, so it is never dereferenced while null.
                Regex regex = null;

                //We match the regex to bring all Dossier with the case number searched and ignore results from only one part search
                if (isReferenceNumberSearch)
                {
                    regex = RegexHelper.GetRegexPatternForRefNumber(normalizedToSearch);
                }

                //Add all Dossier information and the proposal reason 
                foreach (DataRow dr in dtResults.Rows)
                {
                    var dossier = DataRowToDossier(dr);

                    if (isReferenceNumberSearch && Regex.Match(dossier.ReferenceNumber, regex.ToString()).Success)
                    {
                        resultsWithProposalReasonRefNumber.Add(dossier);
                    }

                    // Every row is kept in dossierResults whether or not it matched the regex, and
                    // the matching rows are also collected separately.
                    dossierResults.Add(dossier);
                }

                // Rows from the prefix-free notary query get the same treatment as the main
                // results.
                if (_notaryPrefixService.SearchNotaryPrefixRefNumbers() && dtResultsNotaryDossiers != null)
                {
                    foreach (DataRow dr in dtResultsNotaryDossiers.Rows)
                    {
                        var dossier = DataRowToDossier(dr);

                        if (isReferenceNumberSearch && Regex.Match(dossier.ReferenceNumber, regex.ToString()).Success)
                        {
                            resultsWithProposalReasonRefNumber.Add(dossier);
                        }

                        dossierResults.Add(dossier);
                    }
                }
            }

            // External reference number matches are looked up with the uppercased, untrimmed input
            // and added only to dossierResults, so they are returned only when no reference-number
            // hit passed the regex.
            dossierResults.AddRange(DI.Resolve<IExternalReferenceNumberCacheAdmin>().GetDossiersForExRefNumbers(user, [ toSearch.ToUpper() ]));
        }

        // Regex hits take precedence: if any exist, the broader result list, including the
        // external matches, is discarded.
        if (!resultsWithProposalReasonRefNumber.Any()) return dossierResults;
        resultsWithProposalReasonRefNumber = AddProposalReasonRefNumberToDossiers(resultsWithProposalReasonRefNumber);
        return resultsWithProposalReasonRefNumber;
    }


    /// <summary>
    /// Runs the chosen search query. When it returns nothing and lastOptionUsed is false, it reruns
    /// the command with the two-column substring query; e.g. a case search for 'A ./. B' with no
    /// hits falls back to matching 'A ./. B' anywhere in the case text or reference number.
    /// </summary>
    private DataTable LoadSearchQueryResults(string query, bool lastOptionUsed, string baseQuery, string normalizedToSearch)
    {
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        using var dbConnection = dataAccess.GetNexusDbConnection(RagProduct.WinMacs, RagDbAliasType.MemoryShared);
        using var command = dbConnection.CreateCommand(query);
        IDbTransaction transaction = null;
        BeginRead();
        try
        {
            var dt = dbConnection.LoadDataTable(command, transaction);
            transaction?.Commit();

            if (dt.Rows.Count == 0 && !lastOptionUsed)
            {
                command.CommandText = GetQueryForCaseOrReferenceNumberApprox(baseQuery, normalizedToSearch);
                dt = dbConnection.LoadDataTable(command);
            }

            return dt;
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

    /// <summary>
    /// Runs the prefix-free notary reference-number query built by
    /// GetQueryForRefNrSearchWithoutNotaryPrefix and returns its rows.
    /// </summary>
    private DataTable LoadNotaryDossierSearchQueryResults(string query)
    {
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        using var dbConnection = dataAccess.GetNexusDbConnection(RagProduct.WinMacs, RagDbAliasType.MemoryShared);
        using var command = dbConnection.CreateCommand(query);
        IDbTransaction transaction = null;
        BeginRead();
        try
        {
            var dt = dbConnection.LoadDataTable(command, transaction);
            transaction?.Commit();
            
            if (dt.Rows.Count == 0)
            {
                command.CommandText = query;
                dt = dbConnection.LoadDataTable(command);
            }

            return dt;
        }
        catch (Exception e)
        {
            transaction?.Rollback();
            DI.Resolve<ILogger>().Error(e);
            throw;
        }
        finally
        {
            EndRead();
        }
    }

    /// <summary>
    /// Substring match on either the uppercased case text or the reference number, e.g. '24'
    /// matches the reference number '123/24' and any case text containing '24'.
    /// </summary>
    private static string GetQueryForCaseOrReferenceNumberApprox(string baseQuery, string normalizedToSearch) => baseQuery +
                                                                                                                 $@"and ((DossierCaseSearch like '%{EscapeSqlLiteral(normalizedToSearch)}%') or (ReferenceNumber like '%{EscapeSqlLiteral(normalizedToSearch)}%')) " +
                                                                                                                 @"order by DossierCaseSearch";

    /// <summary>
    /// Splits on single spaces and requires every part in the case text, e.g. 'ABC DEF' gives two
    /// LIKE conditions joined by and. Consecutive spaces produce an empty part whose '%%' pattern
    /// matches any row, so that part adds no restriction.
    /// </summary>
    private static string GetQueryForCaseSearchApproximateMultiPart(string normalizedToSearch, string baseQuery)
    {
        string[] parts = normalizedToSearch.Split(' ');

        return baseQuery +
               @"and ( " + string.Join(" and ", parts.Select(x => "(DossierCaseSearch like '%" + EscapeSqlLiteral(x.Trim()) + @"%')")) +
               @") " +
               @"order by DossierCaseSearch";
    }

    /// <summary>
    /// Returns the LIKE query for a case search ('./.' present) or a reference-number search
    /// (exactly one non-digit character) and reports which one through the out flags. Any other
    /// input returns an empty string with both flags false. E.g. '123/24' yields ReferenceNumber
    /// like '%123%/%24%', and '123.24' yields '%123%.%24%'.
    /// </summary>
    private static string GetQueryForCaseOrReferenceNrSearch(string toSearch,
                                                             string normalizedToSearch,
                                                             string baseQuery,
                                                             out bool isReferenceNumberSearch,
                                                             out bool isCaseSearch)
    {
        isReferenceNumberSearch = false;
        isCaseSearch = false;
        var queryString = string.Empty;

        // './.' is tested on the raw input; in the uppercased text it is replaced by '/' and each
        // trimmed side becomes a substring, e.g. 'ABC ./. DEF' gives DossierCaseSearch LIKE
        // '%ABC%/%DEF%'.
        if (toSearch.Contains("./."))
        {
            string[] searchableParts = normalizedToSearch.Replace("./.", "/").Split('/');

            queryString = baseQuery +
                          @"AND (DossierCaseSearch LIKE '" + EscapeSqlLiteral(string.Join("/", searchableParts.Select(x => "%" + x.Trim() + "%"))) + @"') " +
                          @"ORDER BY DossierCaseSearch";
            isCaseSearch = true;
        }
        else
        {
            // Since either the / or the . could be omitted we have to remove the separator from the string and replace it with costum regex 
            int count = toSearch.Count(c => !char.IsDigit(c));
            // The non-digit count is taken on the untrimmed input, so a leading or trailing space
            // also counts and ' 123/24' is not treated as a reference number. Because exactly one
            // non-digit is present here, the '/' default of FirstOrDefault is not used.
            if (count == 1)
            {
                char regexStartingSeperator =
                    toSearch.Where(c => !char.IsDigit(c)).FirstOrDefault('/');
                var searchableParts = normalizedToSearch.Split(regexStartingSeperator);

                queryString = baseQuery +
                              @"and (ReferenceNumber like '" + EscapeSqlLiteral(string.Join(regexStartingSeperator, searchableParts.Select(x => @"%" + x + "%"))) + @"') " +
                              @"order by DossierCaseSearch";

                isReferenceNumberSearch = true;
            }
        }

        return queryString;
    }

    /// <summary>
    /// Builds a reference-number LIKE query restricted to notary dossiers from the input with its
    /// notary prefix removed. It follows the same one-non-digit rule as
    /// GetQueryForCaseOrReferenceNrSearch and otherwise returns an empty string, which the caller
    /// reads as no extra query.
    /// </summary>
    private string GetQueryForRefNrSearchWithoutNotaryPrefix(string toSearch)
    {
        var queryString = string.Empty;

        var baseQuery = $"SELECT * FROM {DossierCacheTableName} WHERE " +
                        @$"(DossierType = {(int)DossierType.Notary}) ";

        var refNrWithoutPrefix = _notaryPrefixService.RemoveNotaryPrefixFromRefNumber(toSearch.ToUpper());

        // Since either the / or the . could be omitted we have to remove the separator from the string and replace it with costum regex 
        int count = refNrWithoutPrefix.Count(c => !char.IsDigit(c));
        if (count == 1)
        {
            char regexStartingSeperator =
                refNrWithoutPrefix.Where(c => !char.IsDigit(c)).FirstOrDefault('/'); 
            var searchableParts = refNrWithoutPrefix.Split(regexStartingSeperator);

            queryString = baseQuery +
                          @"AND (ReferenceNumber like '" + EscapeSqlLiteral(string.Join(regexStartingSeperator, searchableParts.Select(x => @"%" + x + "%"))) + @"') " +
                          @"ORDER BY DossierCaseSearch";
        }

        return queryString;
    }

    #endregion Querying cache for user defined queries (e.g. search functionality)

    /// <summary>
    /// Returns the cached reference numbers for the given ids, skipping null or blank values. An
    /// empty id list returns before any initialization, and otherwise Init runs first when the
    /// cache is not ready. Ids are matched without a type, so an id cached under two types yields
    /// two numbers.
    /// </summary>
    public List<string> GetRefNumbersForDossierIds(List<Guid> dossierIds)
    {
        var refNumbers = new List<string>();
        if (dossierIds.Count == 0)
        {
            return refNumbers;
        }

        if (!IsInitialized)
        {
            Init();
        }

        using var dataAccess = DI.Resolve<IRagDataAccess>();
        // Opens the cache through the default context instead of RagProduct.WinMacs.
        using var dbConnection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);
        using var command = GetRefNumbersForDossierIdsCommand(dbConnection, dossierIds);
        IDbTransaction transaction = null;

        try
        {
            using var dt = dbConnection.LoadDataTable(command, transaction);
            transaction?.Commit();
            foreach (DataRow dr in dt.Rows)
            {
                var refNr = dr.Field<string>("ReferenceNumber") ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(refNr))
                {
                    refNumbers.Add(refNr);
                }
            }

            return refNumbers;
        }
        catch (Exception e)
        {
            DI.Resolve<ILogger>().Error(e, "Error getting reference numbers for dossier ids.");
            transaction?.Rollback();
            throw;
        }
    }

    /// <summary>
    /// The {0} placeholder receives the id list through GetParametrizedCommand; errors while
    /// creating the command are logged and rethrown.
    /// </summary>
    private static IDbCommand GetRefNumbersForDossierIdsCommand(IRagDbConnection connection, List<Guid> dossierIds)
    {
        try
        {
            return connection.GetParametrizedCommand(@"SELECT ReferenceNumber
                                            FROM DossierCache
                                            WHERE Id IN ({0});", dossierIds);
        }
        catch (Exception e)
        {
            DI.Resolve<ILogger>().Error(e, "Error creating command for getting reference numbers for dossier ids.");
            throw;
        }
    }

    /// <summary>
    /// Resolves external-reference hits to cached dossiers with the same per-item prepared lookup
    /// as GetDossiersForMailCacheHits, but without a transaction. Missing entries are logged and
    /// skipped, and each found dossier takes the external reference number type of its hit.
    /// </summary>
    public List<Dossier> GetDossiersByDossierInfo(List<DossierInfo> dossierInfos)
    {
        if (!IsInitialized)
        {
            throw new InvalidOperationException("Dossiercache is not initialized.");
        }

        var result = new List<Dossier>();
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        using var dbConnection = dataAccess.GetNexusDbConnection(RagProduct.WinMacs, RagDbAliasType.MemoryShared);

        var requestParams = new[] { new RagRequestParam("Id", DbType.Guid), new RagRequestParam("DossierType", DbType.Int32) };

        using var selectDossiersCommand = dbConnection.CreateParametrizedCommand(SearchDossierByIdAndType, requestParams, out var parameterList);
        selectDossiersCommand.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");
        selectDossiersCommand.Prepare();
        IDbTransaction transaction = null;
        BeginRead();
        try
        {
            selectDossiersCommand.Transaction = transaction;
            foreach (var cacheHit in dossierInfos)
            {
                var selectedDossier = GetCachedDossier(cacheHit.Id, cacheHit.Type, dbConnection, selectDossiersCommand, parameterList);
                if (selectedDossier != null)
                {
                    selectedDossier.ExternalReferenceNumberType = cacheHit.ExRefNrType;
                    result.Add(selectedDossier);
                }
                else
                {
                    DI.Resolve<ILogger>().Log(LogLevel.Warn,
                                              $"No chached Dossier for DossierId: " +
                                              $"{cacheHit.Id} DossierType: {cacheHit.Type} could be found in the DossierCache...");
                }
            }

            transaction?.Commit();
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

        return result;
    }

    #region Util

    /// <summary>
    /// Doubles single quotes so the value stays inside a quoted SQL literal, e.g. A'B becomes A''B.
    /// % and _ are left as they are, so in LIKE patterns they keep their wildcard meaning.
    /// </summary>
    private static string EscapeSqlLiteral(string value) => value.Replace("'", "''");

    /// <summary>
    /// Reuses a prepared command by rewriting its two parameters, so calls must not overlap on the
    /// same command. The unique (Id, DossierType) index means at most one row comes back, and null
    /// means there is no cached entry.
    /// </summary>
    private static Dossier GetCachedDossier(Guid id, DossierType dossierType, IRagDbConnection connection, IDbCommand command, IRagCommandParameterList parameterList)
    {
        parameterList["Id"].Value = id;
        parameterList["DossierType"].Value = (int)dossierType;
        using var dt = connection.LoadDataTable(command);
        return dt.Rows.Count > 0 ? DataRowToDossier(dt.Rows[0]) : null;
    }

    /// <summary>
    /// Maps a cache row back to the model through the Column name constants, which must match the
    /// cache table's column names. A null NotaryPrefix becomes an empty string, and Case comes from
    /// DossierCase rather than the uppercased search copy.
    /// </summary>
    private static Dossier DataRowToDossier(DataRow dtRow)
    {
        return new Dossier
        {
            Id = dtRow.Field<Guid>(Column.Id),
            ReferenceNumber = dtRow.Field<string>(Column.ReferenceNumber),
            NotaryPrefix = dtRow.Field<string>(Column.NotaryPrefix) ?? string.Empty,
            Case = dtRow.Field<string>(Column.DossierCase),
            Cause = dtRow.Field<string>(Column.Cause),
            Type = (DossierType)dtRow.Field<int>(Column.DossierType),
            Lawyer = dtRow.Field<string>(Column.Lawyer),
            Clerk = dtRow.Field<string>(Column.Clerk)
        };
    }

    #endregion Util
}
