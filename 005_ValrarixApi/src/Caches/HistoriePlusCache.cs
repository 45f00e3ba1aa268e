/*
 * Builds and queries a table in the shared in-memory database that links HistoriePlus entries to
 * dossiers. InitializeCacheTable drops and recreates the table, which is indexed on
 * HistoriePlusAutoRel. LoadDataFromDb then reads rows joining MailItemImportInfo with HistoriePlus
 * from each licensed product's application database, maps them to entries and inserts them in
 * parallel chunks. Add inserts single entries under the base class write lock.
 * GetImportHistoryForMails combines the mail, import info and dossier caches with this table to
 * report, per mail hash, whether and where a mail was imported.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Api.Helpers;
using Valrarix.Api.Interfaces;
using Valrarix.Api.Models.Mails;
using Valrarix.Api.Util;
using Valrarix.Components.DataAccess;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using Valrarix.Components.IniFileAccess;
using Valrarix.DataTransfer.Enums;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Api.Caches;

/// <summary>
/// Cache for historie plus entries.
/// Historie plus entries are an aggregation of multiple subitem detail links. (Relationship 1-n)
/// This relationship yields to duplicate entries in the cache. (e.g. Import Action from E-Mail to one detail link, Client will also be added if client has a detail link).
/// All duplicates get distinctive id's for every thing but the dossierAutoRel, which is unique despite duplicates.
/// <see cref="IHistoriePlusCache"/>
/// <see cref="MemoryTableBaseCache{T}"/>
/// </summary>
internal class HistoriePlusCache : MemoryTableBaseCache<HistoriePlusEntry>,
	IHistoriePlusCacheAdmin, IHistoriePlusCache
{
	/// <summary>
	/// Fixed table name used by ClearCacheTable, Add, LoadDataFromList and the dossier lookup, and
	/// as the label in log entries; InitializeCacheTable and LoadDataFromDb instead write to the
	/// table name they are given.
	/// </summary>
	private const string HistoriePlusCacheTableName = "HistoriePlusCache";
	/// <summary>
	/// Prepended to both read queries so that the same statement batch first sets the options that
	/// turn off hash and merge joins.
	/// </summary>
	private const string QueryOptions = "set $SQL$NO_HASH_JOIN = 1; set $SQL$NO_MERGE_JOIN = 1; ";

	/// <summary>
	/// Started in InitializeCacheTable and stopped at the end of LoadAllHistoriePlusEntries, so the
	/// logged elapsed time spans dropping and recreating the table as well as loading it.
	/// </summary>
	private readonly Stopwatch _stopwatch = new Stopwatch();
	/// <summary>
	/// Read once per process; when true, each dossier type runs an extra COUNT query before loading
	/// so the first log entry carries the expected row count.
	/// </summary>
	private static readonly bool AdvancedCacheLogging = AppSettingsReader.GetBoolValue("Caches:AdvancedLogging");

	public override void InitializeCacheTable(string tableName, bool withSearchIndices)
	{
		_stopwatch.Start();

		using var dataAccess = DI.Resolve<IRagDataAccess>();
		using var connection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);

		// Dropping first makes initialization repeatable: any earlier table of this name and its
		// rows are discarded before the new one is created.
		var dropTableQuery = "DROP TABLE IF EXISTS " + tableName;
		connection.ExecuteNonQuery(dropTableQuery);

		// Id is the primary key, so a second insert with an existing Id fails; the index on
		// HistoriePlusAutoRel serves the lookup in GetDossierIdForHistoriePlusEntry.
		var createStatement = $"CREATE TABLE {tableName}\r\n" +
		                      "                              (Id NVARCHAR(77) NOT NULL PRIMARY KEY,\r\n" +
		                      "                              HistoriePlusAutoRel GUID, \r\n" +
		                      "                              DossierType INT,\r\n" +
		                      "                              DossierAutoRel GUID);\r\n" +
		                      $"                            CREATE INDEX IX_{tableName}_HistoriePlusAutoRel\r\n" +
		                      $"                            ON {tableName} (HistoriePlusAutoRel)";
		connection.ExecuteNonQuery(createStatement);
	}

	public override void ClearCacheTable()
	{
		using var dataAccess = DI.Resolve<IRagDataAccess>();
		using var connection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);
		// Removes all rows from the fixed table but keeps its structure and index.
		connection.ExecuteNonQuery("Delete from HistoriePlusCache");
	}

	public override void LoadDataFromDb(string targetTableName)
	{
		LoadAllHistoriePlusEntries(targetTableName);
	}

	private void LoadAllHistoriePlusEntries(string targetTableName)
	{
		using var dataAccess = DI.Resolve<IRagDataAccess>();
		var licenseInfo = DI.Resolve<ILicenseInfo>();
		// A dossier type is loaded only when its license flag is set and a context exists for the
		// product; notary dossiers are read through the lawyer product, as in the second branch
		// below.
		var searchLawyer = licenseInfo.LicensedWinMacsLawyerDossiers && dataAccess.ContextExists(RagProduct.Lawyer);
		var searchNotary = licenseInfo.LicensedWinMacsNotaryDossiers && dataAccess.ContextExists(RagProduct.Lawyer);
		var searchInsolvency = licenseInfo.LicensedInsoMacs && dataAccess.ContextExists(RagProduct.Insolvency);

		// The three dossier types are read and written concurrently into the same target table. An
		// unlicensed type yields an empty list, so its write does nothing. A failure in any branch
		// surfaces as an AggregateException after all branches finish, and the elapsed time is
		// then not logged.
		Parallel.Invoke(() =>
		{
			var historiePlusEntries =
				searchLawyer
					? GetAllHistoriePlusEntriesForDossierType(DossierType.Judicial, RagProduct.Lawyer)
					: new List<HistoriePlusEntry>();
			WriteEntriesToCache(historiePlusEntries, targetTableName);
		}, () =>
		{
			var historiePlusEntries =
				searchNotary
					? GetAllHistoriePlusEntriesForDossierType(DossierType.Notary, RagProduct.Lawyer)
					: new List<HistoriePlusEntry>();
			WriteEntriesToCache(historiePlusEntries, targetTableName);
		}, () =>
		{
			var historiePlusEntries =
				searchInsolvency
					? GetAllHistoriePlusEntriesForDossierType(DossierType.Insolvency, RagProduct.Insolvency)
					: new List<HistoriePlusEntry>();
			WriteEntriesToCache(historiePlusEntries, targetTableName);
		});

		_stopwatch.Stop();
		CacheLoggingHelper.LogElapsedTimeCacheInit(HistoriePlusCacheTableName, _stopwatch.ElapsedMilliseconds);
	}

	/// <summary>
	/// Requests will leave out entries with exceptional masterart
	/// </summary>
	/// <param name="type">DossierType</param>
	/// <param name="product">Product in ini file</param>
	/// <returns>HistoriePlusEntries for dosserType</returns>
	private static List<HistoriePlusEntry> GetAllHistoriePlusEntriesForDossierType(DossierType type,
		RagProduct product)
	{
		var returnEntries = new List<HistoriePlusEntry>();

		using var dataAccess = DI.Resolve<IRagDataAccess>();
		using var connection = dataAccess.GetNexusDbConnection(product, RagDbAliasType.AppDb);
		// Prefix such as "RagShared." that qualifies the MailItemImportInfo table in the queries.
		var alias = GetRagSharedAliasName(product);
		using var command = CreateDbCommandAllHistoriePlusEntries(connection, type, alias);
		command.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");

		IDbTransaction? transaction = null;
		try
		{
			// -1 stands for an unknown count when advanced logging is off; the real count replaces
			// it once the table is loaded.
			var totalRows = AdvancedCacheLogging ? GetRowCountAllHistoriePlusEntries(connection, type, alias) : -1;
			CacheLoggingHelper.LogCacheInit(HistoriePlusCacheTableName, totalRows, product, type);
			// The whole result is materialized in a DataTable before mapping and is disposed at
			// the end of the try block.
			using var dataTable = connection.LoadDataTable(command, transaction);
			transaction?.Commit();
			totalRows = dataTable.Rows.Count;
			CacheLoggingHelper.LogCacheDbProgress(HistoriePlusCacheTableName, totalRows, product, type);
			var entries = DataTableService.MapDataTableToHistoriePlusEntries(dataTable);
			returnEntries.AddRange(entries);
			CacheLoggingHelper.LogCacheDbRowsToModelProgress(HistoriePlusCacheTableName, totalRows, product, type);
		}
		catch (Exception e)
		{
			// Errors are logged and rethrown, so one failing dossier type fails its branch and
			// with it the whole load.
			DI.Resolve<NLog.ILogger>().Error(e);
			transaction?.Rollback();
			throw;
		}

		return returnEntries;
	}

	private static string GetRagSharedAliasName(RagProduct product)
	{
		try
		{
			// Under unit tests the prefix is empty, so the queries use unqualified table names.
			if (UnitTestDetector.IsUnitTest()) return string.Empty;

			var ragRacSysIniFilesClass = new RagRacSysIniFiles(false);
			var racSysIniFile = ragRacSysIniFilesClass.GetRacSysIniFile(product);
			var aliasRagSharedDb = racSysIniFile?.Read("AliasRagSharedDb", "Database");
			// A missing or blank "AliasRagSharedDb" key in the "Database" section gives
			// "RagShared."; a value "Shared2" gives "Shared2.".
			var result = string.IsNullOrWhiteSpace(aliasRagSharedDb) ? "RagShared" : aliasRagSharedDb;

			// The trailing dot lets callers put the alias directly in front of a table name, as in
			// "{alias}MailItemImportInfo".
			return result + ".";
		}
		catch (Exception e)
		{
			DI.Resolve<NLog.ILogger>().Error(e, "Error reading RagShared alias from ini file.");
			// Errors while reading the ini file fall back to the default alias instead of stopping
			// the load.
			return "RagShared.";
		}
	}

	/// <summary>
	/// Ignores entries with exceptional masterate
	/// </summary>
	private static IDbCommand CreateDbCommandAllHistoriePlusEntries(IRagDbConnection connection, DossierType type,
		string ragSharedAlias)
	{
		try
		{
			// MasterArt is derived from the dossier type, so only HistoriePlus rows of that type
			// are returned.
			var commandParameters = new[]
			{
				new RagRequestParam("MasterArt", DbType.Int32, DossierTypeHelper.DossierTypeToMasterArt(type))
			};

			// The inner join keeps only HistoriePlus rows referenced by an import info; a
			// HistoriePlus row referenced by several import infos is returned once per reference.
			var query = $"SELECT h.AutoRel, h.MasterArt, h.Masterlink\r\n" +
			            $"                                       FROM {ragSharedAlias}MailItemImportInfo i\r\n" +
			            $"                                       JOIN HistoriePlus h \r\n" +
			            $"                                        ON h.AutoRel = i.HistoriePlusAutoRel\r\n" +
			            $"                                       WHERE h.MasterArt = :MasterArt;";

			return connection.CreateParametrizedCommand(QueryOptions + query, commandParameters);
		}
		catch (Exception e)
		{
			DI.Resolve<NLog.ILogger>().Error(e, "Error creating command for getting all HistoriePlus entries.");
			throw;
		}
	}

	/// <summary>
	/// Rows with exceptional masterate will be excluded from result.
	/// </summary>
	private static long GetRowCountAllHistoriePlusEntries(IRagDbConnection connection, DossierType type,
		string ragSharedAlias)
	{
		// Uses the same join and filter as the load query, so the count matches the rows the load
		// would return at that moment.
		var commandParameters = new[]
		{
			new RagRequestParam("MasterArt", DbType.Int32, DossierTypeHelper.DossierTypeToMasterArt(type))
		};

		var query = $"SELECT COUNT(*)\r\n" +
		            $"                                       FROM {ragSharedAlias}MailItemImportInfo i\r\n" +
		            $"                                       JOIN HistoriePlus h \r\n" +
		            $"                                        ON h.AutoRel = i.HistoriePlusAutoRel\r\n" +
		            $"                                       WHERE h.MasterArt = :MasterArt;";

		using var command = connection.CreateParametrizedCommand(QueryOptions + query, commandParameters);
		command.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");

		try
		{
			return connection.ExecuteScalar(command);
		}
		catch (Exception e)
		{
			DI.Resolve<NLog.ILogger>().Error(e, "Error getting row count of HistoriePlusCache entries.");
			throw;
		}
	}

	private static IEnumerable<HistoriePlusEntry> MapDataTableToHistoriePlusEntries(DataTable dt)
	{
		var entries = new List<HistoriePlusEntry>();

		for (var i = 0; i < dt.Rows.Count; i++)
		{
			var entry = new HistoriePlusEntry
			{
				Id = $"{dt.Rows[i].Field<Guid>("AutoRel")}-{dt.Rows[i].Field<int>("MasterArt")}",
				HistoriePlusAutoRel = dt.Rows[i].Field<Guid>("AutoRel"),
				DossierType = DossierTypeHelper.MasterArtToDossierType(dt.Rows[i].Field<int>("MasterArt")),
				DossierAutoRel = dt.Rows[i].Field<Guid>("Masterlink")
			};
			entries.Add(entry);
		}

		return entries;
	}

	private static void WriteEntriesToCache(IEnumerable<HistoriePlusEntry> entries, string targetTableName)
	{
		// Entries are split into chunks of 250 that are inserted in parallel, each on its own
		// connection; 1,001 entries give five chunks, the last holding one entry. The order of
		// inserts across chunks is not defined.
		Parallel.ForEach(entries.Chunk(250), historiePlusEntries =>
		{
			using var dataAccess = DI.Resolve<IRagDataAccess>();
			using var connection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);
			InsertHistoriePlusEntriesChunkToTable(targetTableName, connection, historiePlusEntries);
		});
	}

	private static void InsertHistoriePlusEntriesChunkToTable(
		string targetTableName,
		IRagDbConnection connection, IEnumerable<HistoriePlusEntry> historiePlusEntries,
		IDbTransaction? transaction = null)
	{
		var commandParameters = new[]
		{
			new RagRequestParam("Id", DbType.String),
			new RagRequestParam("HistoriePlusAutoRel", DbType.Guid),
			new RagRequestParam("DossierType", DbType.Int32),
			new RagRequestParam("DossierAutoRel", DbType.Guid)
		};

		// The out parameter list gives handles to the command's parameters, so the same command
		// can be reused for every entry.
		using var command = connection.CreateParametrizedCommand(
			$"INSERT INTO {targetTableName} (Id, HistoriePlusAutoRel, DossierType, DossierAutoRel)\r\n" +
			$"                       Values(:Id, :HistoriePlusAutoRel, :DossierType, :DossierAutoRel)",
			commandParameters,
			out var parameterList);

		// Prepared once, then executed once per entry with fresh parameter values.
		command.Prepare();

		try
		{
			// Each entry is a separate insert; an entry whose Id already exists raises an
			// exception that is logged and rethrown, ending this chunk.
			foreach (var entry in historiePlusEntries)
			{
				FillParameterList(parameterList, entry);
				connection.ExecuteNonQuery(command, transaction);
			}
		}
		catch (Exception e)
		{
			DI.Resolve<NLog.ILogger>().Log(NLog.LogLevel.Error, e);
			throw;
		}
	}

	/// <summary>
	/// All four values are overwritten for each entry, so nothing from the previous entry carries
	/// over into the next insert.
	/// </summary>
	private static void FillParameterList(IRagCommandParameterList parameterList, HistoriePlusEntry item)
	{
		parameterList["Id"].Value = item.Id;
		parameterList["HistoriePlusAutoRel"].Value = item.HistoriePlusAutoRel;
		parameterList["DossierType"].Value = item.DossierType;
		parameterList["DossierAutoRel"].Value = item.DossierAutoRel;
	}

	public override void LoadDataFromList(IEnumerable<HistoriePlusEntry> entries)
	{
		// Always writes to the fixed table, regardless of the name given to InitializeCacheTable.
		WriteEntriesToCache(entries, HistoriePlusCacheTableName);
	}

	public override string GetCacheTableName()
	{
		return HistoriePlusCacheTableName;
	}

	public void Add(Guid autoRelHistoriePlus, Dossier? dossier = null)
	{
		// Initializes the cache lazily on first use.
		if (!IsInitialized)
			Init();

		using var dataAccess = DI.Resolve<IRagDataAccess>();
		using var connection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);
		var commandParameters = new[]
		{
			new RagRequestParam("Id", DbType.String, $"{autoRelHistoriePlus}-{dossier?.MasterArt ?? -1}"),
			new RagRequestParam("HistoriePlusAutoRel", DbType.Guid, autoRelHistoriePlus),
			new RagRequestParam("DossierType", DbType.Int32, dossier?.Type),
			new RagRequestParam("DossierAutoRel", DbType.Guid, dossier?.Id)
		};

		using var command = connection.CreateParametrizedCommand(
			"INSERT INTO HistoriePlusCache (Id, HistoriePlusAutoRel, DossierType, DossierAutoRel)\r\n" +
			"                       Values(:Id, :HistoriePlusAutoRel, :DossierType, :DossierAutoRel)", commandParameters);
		IDbTransaction? transaction = null;

		// The write lock is held only around the insert itself; the connection and command are
		// created outside it.
		CacheLock.EnterWriteLock();
		try
		{
			connection.ExecuteNonQuery(command);
			transaction?.Commit();
		}
		catch (Exception e)
		{
			DI.Resolve<NLog.ILogger>().Error(e);
			transaction?.Rollback();
			throw;
		}
		finally
		{
			CacheLock.ExitWriteLock();
		}
	}


	public Dictionary<string, ImportHistory> GetImportHistoryForMails(List<string> mailHashes)
	{

		try
		{
			// Mail hashes are processed in parallel, so results are gathered in a concurrent
			// dictionary; for a repeated hash, TryAdd keeps the first result. The result is copied
			// into a plain Dictionary before it is returned.
			var result = new ConcurrentDictionary<string, ImportHistory>();
			Parallel.ForEach(mailHashes, mailHash =>
			{
				var importHistory = new ImportHistory
				{
					HasBeenImportedBefore = DI.Resolve<IMailCache>().IsMailImported(mailHash)
				};
				if (importHistory.HasBeenImportedBefore)
				{
					var dossierIds = new List<Guid>();
					// When no mail item is found for the hash, the mail still counts as imported
					// but has no dossiers and no without-dossier flag.
					var mailItemAutoRel = DI.Resolve<IMailCacheAdmin>().GetMailItemAutoRelForMailHash(mailHash);
					if (mailItemAutoRel.HasValue)
					{
						var historiePlusEntries = DI.Resolve<IMailImportInfoCacheAdmin>()
							.GetHistoriePlusEntriesForMailItemAutoRel(mailItemAutoRel);
						foreach (var entry in historiePlusEntries)
						{
							// A null dossier id means the entry was imported without a dossier, or
							// that no cache row exists for it.
							var dossierId = this.GetDossierIdForHistoriePlusEntry(entry);
							if (dossierId != null) dossierIds.Add(dossierId.Value);

							// Once an entry without a dossier has set this flag, later entries
							// cannot clear it.
							if (!importHistory.ImportedToScanMacsWithoutDossier)
								importHistory.ImportedToScanMacsWithoutDossier = dossierId == null;
						}

						// Reference numbers are fetched in one call for all dossier ids of the
						// mail; an id can appear more than once if several entries point to the
						// same dossier.
						if (dossierIds.Count > 0)
							importHistory.ImportedToDossiers =
								DI.Resolve<IDossierCacheAdmin>().GetRefNumbersForDossierIds(dossierIds);
					}
				}

				result.TryAdd(mailHash, importHistory);
			});

			return result.ToDictionary(x => x.Key, x => x.Value);
		}
		catch (Exception e)
		{
			DI.Resolve<NLog.ILogger>().Error(e, "Error getting import history for mail hashes.");
			throw;
		}
	}

	/// <summary>
	/// Returns DossierAutoRel from the first matching row, or null when there is no row or the
	/// column is null. When several rows share the AutoRel, no ORDER BY fixes which one comes
	/// first.
	/// </summary>
	private Guid? GetDossierIdForHistoriePlusEntry(Guid historiePlusAutoRel)
	{
		if (!IsInitialized)
			Init();

		using var dataAccess = DI.Resolve<IRagDataAccess>();
		using var connection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);
		var commandParameters = new[]
		{
			new RagRequestParam("HistoriePlusAutoRel", DbType.Guid, historiePlusAutoRel),
		};

		using var command = connection.CreateParametrizedCommand(
			$"SELECT DossierAutoRel \r\n" +
			$"                      FROM HistoriePlusCache\r\n" +
			$"                      WHERE HistoriePlusAutoRel = :HistoriePlusAutoRel;",
			commandParameters);
		IDbTransaction? transaction = null;

		// EndRead is called in the finally block, so the read bracket is closed even when the
		// query throws.
		BeginRead();
		try
		{
			using var result = connection.LoadDataTable(command, transaction);
			transaction?.Commit();
			return result.Rows.Count > 0 ? result.Rows[0].Field<Guid?>("DossierAutoRel") : null;
		}
		catch (Exception e)
		{
			DI.Resolve<NLog.ILogger>().Error(e);
			transaction?.Rollback();
			throw;
		}
		finally
		{
			EndRead();
		}
	}
}
