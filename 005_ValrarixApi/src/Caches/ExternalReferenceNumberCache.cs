/*
 * Keeps a copy of external reference numbers (column AZ) in a table of the shared memory database
 * so that dossiers can be found by reference number. InitializeCacheTable drops and recreates the
 * table. LoadDataFromDb then reads the rows for each licensed dossier type from that type's
 * application database and writes them in parallel chunks of 250. For later changes,
 * GetChangedExternalReferenceNumbersWithinTimeFrame reads rows changed in a time window, and
 * UpdateExternalReferenceNumber inserts or updates single rows once the cache is initialized.
 * Lookups and existence checks run between BeginRead and EndRead, and row updates hold CacheLock's
 * write lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Api.Helpers;
using Valrarix.Api.Interfaces;
using Valrarix.Api.Models.Dossiers.v1._0;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.Components.DataAccess;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.DataTransfer.Enums;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Api.Caches
{
    /// <summary>
    /// Table-backed cache of ExternalReferenceNumber rows keyed by AutoRel, which is filled from
    /// ExternalReferenceNumber.Id.
    /// </summary>
    internal class ExternalReferenceNumberCache : MemoryTableBaseCache<ExternalReferenceNumber>, IExternalReferenceNumberCacheAdmin
    {
        /// <summary>
        /// Fixed cache table name used by LoadDataFromList, by the single-row update path and by
        /// the lookups. InitializeCacheTable and LoadDataFromDb instead write to whatever table
        /// name they are given.
        /// </summary>
        private const string ExRefNrCacheTableName = "ExternalReferenceNumberCache";

        /// <summary>
        /// Dropping the table first means a rerun always starts from an empty table with this exact
        /// schema. The index on AZ serves the lookup in GetDossierInfoForExRefNumbers, which
        /// filters with AZ IN (...).
        /// </summary>
        public override void InitializeCacheTable(string tableName, bool withSearchIndices)
        {
            using var dataAccess = DI.Resolve<IRagDataAccess>();
            using var connection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);

            var dropStatement = $"DROP TABLE IF EXISTS {tableName}";
            connection.ExecuteNonQuery(dropStatement);

            var tableCreateStatement =
                $@"CREATE TABLE {tableName}
                              (AutoRel GUID NOT NULL PRIMARY KEY, 
                               MasterArt INT,
                               MasterLink GUID,
                               AZArt INT,
                               AZ NVARCHAR(60));
                            CREATE INDEX IX_{tableName}_AZ
                            ON {tableName} (AZ)";
            connection.ExecuteNonQuery(tableCreateStatement);
        }

        /// <summary>
        /// Removes every row by naming the table literally, but leaves the table and its AZ index
        /// in place, so new rows can be inserted straight away.
        /// </summary>
        public override void ClearCacheTable()
        {
            using var dataAccess = DI.Resolve<IRagDataAccess>();
            using var connection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);

            connection.ExecuteNonQuery("Delete from ExternalReferenceNumberCache");
        }

        /// <summary>
        /// Full reload into the given target table. All rows are read before any are written, so a
        /// read failure for one dossier type leaves the target table untouched.
        /// </summary>
        public override void LoadDataFromDb(string targetTableName)
        {
            LoadAllExRefNumbers(targetTableName);
        }

        private static void LoadAllExRefNumbers(string targetTableName)
        {
            using var dataAccess = DI.Resolve<IRagDataAccess>();

            var exRefNumbers = GetAllExRefNumbers();
            WriteEntriesToCache(exRefNumbers, targetTableName);
        }

        /// <summary>
        /// Queries only the dossier types that are licensed, in the order lawyer, notary,
        /// insolvency, and concatenates their results. If none is licensed, the list is empty and
        /// the later write does nothing.
        /// </summary>
        private static List<ExternalReferenceNumber> GetAllExRefNumbers()
        {
            var exRefNumbersOfAllMacsDossierTypes = new List<ExternalReferenceNumber>();

            var licenseInfo = DI.Resolve<ILicenseInfo>();
            if (licenseInfo.LicensedWinMacsLawyerDossiers)
                exRefNumbersOfAllMacsDossierTypes.AddRange(GetExRefNumbersForDossierType(DossierType.WinMacsLawyerDossier));
            
            if (licenseInfo.LicensedWinMacsNotaryDossiers)
                exRefNumbersOfAllMacsDossierTypes.AddRange(GetExRefNumbersForDossierType(DossierType.WinMacsNotaryDossier));

            if (licenseInfo.LicensedInsoMacs)
                exRefNumbersOfAllMacsDossierTypes.AddRange(GetExRefNumbersForDossierType(DossierType.WinMacsInsoDossier));
            return exRefNumbersOfAllMacsDossierTypes;
        }

        /// <summary>
        /// Each dossier type has its own database context. The query keeps only Aktenzeichen rows
        /// whose MasterArt matches this type and whose MasterLink joins to an AutoRel in the type's
        /// dossier table.
        /// </summary>
        private static List<ExternalReferenceNumber> GetExRefNumbersForDossierType(DossierType dossierType)
        {
            var exRefNumbers = new List<ExternalReferenceNumber>();

            using var dataAccess = DI.Resolve<IRagDataAccess>();
            using var connection = dataAccess.GetNexusDbConnection(
                DossierTypeHelper.ContextForDossierType(dossierType), RagDbAliasType.AppDb);

            var command = connection.CreateCommand($@"SELECT Ex.AutoRel, Ex.MasterArt, Ex.MasterLink, Ex.AZArt, Ex.AZ
                       FROM (SELECT AutoRel 
                             FROM {DossierTypeHelper.GetTableNameForDossierType(dossierType)}) AK
                                INNER JOIN RagShared.Aktenzeichen Ex 
                                    ON Ex.MasterArt = {DossierTypeHelper.DossierTypeToMasterArt(dossierType)} 
                                       AND Ex.MasterLink = AK.AutoRel");
            command.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");
                
            IDbTransaction transaction = null;
            try
            {
                // The loaded rows are mapped into ExternalReferenceNumber objects. Any failure is
                // logged and rethrown, which aborts the whole reload.
                using var dataTable = connection.LoadDataTable(command, transaction);
                transaction?.Commit();
                exRefNumbers.AddRange(DataTableService.MapDataTableToExRefNumbers(dataTable));

            }
            catch (Exception ex)
            {
                DI.Resolve<NLog.ILogger>().Error(ex);
                transaction?.Rollback();
                throw;
            }

            return exRefNumbers;
        }

        private static void WriteEntriesToCache(IEnumerable<ExternalReferenceNumber> entries, string targetTableName)
        {
            // Example: 1,001 entries become four chunks of 250 and one chunk of 1. Each chunk may
            // run on a separate thread with its own connection and prepared insert. An empty input
            // produces no chunks. Exceptions from the chunks surface from Parallel.ForEach as an
            // AggregateException after the loop ends.
            var chunkSize = 250;
            Parallel.ForEach(entries.Chunk(chunkSize), (exRefNumbers) =>
            {
                using var dataAccess = DI.Resolve<IRagDataAccess>();
                using var connection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);
                InsertExRefNumbersChunkToTable(targetTableName, connection, exRefNumbers);
            });
        }

        /// <summary>
        /// Inserts the rows one at a time through a single prepared command. A repeated AutoRel
        /// breaks the primary key. The exception is then logged and rethrown, and rows inserted
        /// earlier in the chunk remain.
        /// </summary>
        private static void InsertExRefNumbersChunkToTable(string targetTableName, IRagDbConnection connection,
            IEnumerable<ExternalReferenceNumber> exRefNumbers, IDbTransaction transaction = null)
        {
            var requestParams = new[]
            {
                new RagRequestParam("AutoRel", DbType.Guid),
                new RagRequestParam("MasterArt", DbType.Int32),
                new RagRequestParam("MasterLink", DbType.Guid),
                new RagRequestParam("AZArt", DbType.Int32),
                new RagRequestParam("AZ", DbType.String)
            };

            using var insertCommand = connection.CreateParametrizedCommand(
                $@"INSERT INTO {targetTableName} (AutoRel, MasterArt, MasterLink, AZArt, AZ)
                       Values(:AutoRel, :MasterArt, :MasterLink, :AZArt, :AZ)",
                requestParams, out var parameterList);
            // The command is prepared once. Only the parameter values change for each row in the
            // loop below.
            insertCommand.Prepare();

            try
            {
                foreach (var item in exRefNumbers)
                {
                    FillParameterList(parameterList, item);
                    connection.ExecuteNonQuery(insertCommand, transaction);
                }
            }
            catch (Exception ex)
            {
                DI.Resolve<NLog.ILogger>().Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Copies one model into the named parameters. DossierType is stored as its MasterArt
        /// number, and MasterArtToDossierType turns it back when reading.
        /// </summary>
        private static void FillParameterList(IRagCommandParameterList parameterList, ExternalReferenceNumber item)
        {
            parameterList["AutoRel"].Value = item.Id;
            parameterList["MasterArt"].Value = DossierTypeHelper.DossierTypeToMasterArt(item.DossierType);
            parameterList["MasterLink"].Value = item.DossierId;
            parameterList["AZArt"].Value = item.Type;
            parameterList["AZ"].Value = item.ReferenceNumber;
        }

        /// <summary>
        /// Appends to the fixed cache table without clearing it first, so an entry whose Id is
        /// already cached fails on the primary key.
        /// </summary>
        public override void LoadDataFromList(IEnumerable<ExternalReferenceNumber> entries)
        {
            WriteEntriesToCache(entries, ExRefNrCacheTableName);
        }

        public override string GetCacheTableName()
        {
            return ExRefNrCacheTableName;
        }

        /// <summary>
        /// Two steps: the reference numbers are resolved to dossier ids and types through this
        /// cache, filtered by the user's rights, and the dossier cache then turns those into full
        /// Dossier objects. Errors are logged and rethrown.
        /// </summary>
        public List<Dossier> GetDossiersForExRefNumbers(User user, List<string> exRefNumbers)
        {
            try
            {
                var dossierInfos = GetDossierInfoForExRefNumbers(user, exRefNumbers);
                
                var dossiers =
                    DI.Resolve<IDossierCacheAdmin>().GetDossiersByDossierInfo(dossierInfos);
                return dossiers;
            }
            catch (Exception ex)
            {
                DI.Resolve<NLog.ILogger>()
                    .Error(ex, "Error getting dossiers for external reference numbers.");
                throw;
            }
        }

        public IEnumerable<ExternalReferenceNumber> GetChangedExternalReferenceNumbersWithinTimeFrame(DateTime from,
            DateTime to)
        {
            return GatherChangedExternalReferenceNumbers(from, to);
        }

        /// <summary>
        /// Reads from the shared database's Aktenzeichen table, not from the cache table. Unlike
        /// the other loaders, errors are logged but not rethrown, so a failed read returns the rows
        /// collected so far, possibly none.
        /// </summary>
        private static List<ExternalReferenceNumber> GatherChangedExternalReferenceNumbers(DateTime from,
            DateTime to)
        {
            var changedExternalReferenceNumbers = new List<ExternalReferenceNumber>();

            using var dataAccess = DI.Resolve<IRagDataAccess>();
            using var connection =
                dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.RagShared);

            using var command = GetDbCommandChangedExternalReferenceNumbers(connection, from, to);
            
            // Same long-running timeout setting as the full load, since a wide time window can
            // match many rows.
            command.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");

            IDbTransaction transaction = null;
            try
            {
                var dataTable = connection.LoadDataTable(command, transaction);
                transaction?.Commit();

                foreach (DataRow dr in dataTable.Rows)
                {
                    // Maps each row inline. The stored MasterArt number is converted back to a
                    // DossierType.
                    var item = new ExternalReferenceNumber()
                    {
                        Id = dr.Field<Guid>("AutoRel"),
                        DossierId = dr.Field<Guid>("MasterLink"),
                        DossierType = DossierTypeHelper.MasterArtToDossierType(dr.Field<int>("MasterArt")),
                        Type = dr.Field<int>("AZArt"),
                        ReferenceNumber = dr.Field<string>("AZ")
                    };

                    changedExternalReferenceNumbers.Add(item);
                }
            }
            catch (Exception ex)
            {
                DI.Resolve<NLog.ILogger>().Error(ex);
                transaction?.Rollback();
            }

            return changedExternalReferenceNumbers;
        }

        /// <summary>
        /// Upsert by AutoRel. It does nothing until the cache has been initialized, so changes seen
        /// before the first load are skipped rather than written into a missing table.
        /// </summary>
        public void UpdateExternalReferenceNumber(ExternalReferenceNumber exRefNr)
        {
            // The existence check and the following write take the lock separately, not as one
            // locked step.
            if (IsInitialized)
            {
                if (ExternalReferenceNumberExists(exRefNr))
                    RefreshExternalReferenceNumber(exRefNr);
                else
                    AddExternalReferenceNumber(exRefNr);
            }
        }

        /// <summary>
        /// Counts the rows with this AutoRel. If the check fails, the error is logged and false is
        /// returned, so the caller then tries an insert.
        /// </summary>
        private bool ExternalReferenceNumberExists(ExternalReferenceNumber exRefNr)
        {
            bool exists = false;
            using var dataAccess = DI.Resolve<IRagDataAccess>();
            using var connection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(),
                RagDbAliasType.MemoryShared);

            // BeginRead is called before the try block and EndRead in finally, so the read section
            // is always closed, even when the query throws.
            BeginRead();
            try
            {
                using var countCommand = connection.CreateParametrizedCommand(
                    $@"SELECT COUNT(*)  
                       FROM {GetCacheTableName()}
                       WHERE AutoRel = :AutoRel;",
                    new RagRequestParam("AutoRel", DbType.Guid, exRefNr.Id));
                exists = connection.ExecuteScalar(countCommand) > 0;
            }
            catch (Exception ex)
            {
                DI.Resolve<NLog.ILogger>().Error(ex,"Error checking if external reference number '" + exRefNr.ReferenceNumber + "' exists in cache.");
            }
            finally
            {
                EndRead();
            }

            return exists;
        }

        /// <summary>
        /// Overwrites every non-key column of the row with this AutoRel. If no row matches, no
        /// error is raised.
        /// </summary>
        private static void RefreshExternalReferenceNumber(ExternalReferenceNumber exRefNr)
        {
            using var dataAccess = DI.Resolve<IRagDataAccess>();
            using var connection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);

            var requestParams = new RagRequestParam[]
            {
                new RagRequestParam("AutoRel", DbType.Guid, exRefNr.Id),
                new RagRequestParam("MasterArt", DbType.Int32, DossierTypeHelper.DossierTypeToMasterArt(exRefNr.DossierType)),
                new RagRequestParam("MasterLink", DbType.Guid, exRefNr.DossierId),
                new RagRequestParam("AZArt", DbType.Int32, exRefNr.Type),
                new RagRequestParam("AZ", DbType.String, exRefNr.ReferenceNumber)
            };
            using var command = connection.CreateParametrizedCommand(
                $@"UPDATE {ExRefNrCacheTableName}
                   SET MasterArt = :MasterArt, MasterLink = :MasterLink, AZArt = :AZArt, AZ = :AZ
                   WHERE AutoRel = :AutoRel;",
                requestParams);
            command.Prepare();
            IDbTransaction transaction = null;
            // The write lock is taken only after the command is built and prepared, so it is held
            // just for the execution. The finally block releases it even when the update throws.
            CacheLock.EnterWriteLock();
            try
            {
                connection.ExecuteNonQuery(command, transaction);
            }
            catch (Exception ex)
            {
                DI.Resolve<NLog.ILogger>().Error(ex,"Error updating external reference number in cache.");
                transaction?.Rollback();
                throw;
            }
            finally
            {
                CacheLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Reuses the parallel chunk path with a one-item list, which yields exactly one chunk of
        /// one insert.
        /// </summary>
        private static void AddExternalReferenceNumber(ExternalReferenceNumber exRefNr)
        {
            WriteEntriesToCache(new List<ExternalReferenceNumber>() { exRefNr }, ExRefNrCacheTableName);
        }

        /// <summary>
        /// The window is half-open, from exclusive to inclusive. Example: with windows 10:00–10:05
        /// and 10:05–10:10, a row changed at exactly 10:05 is returned only by the first window, so
        /// back-to-back windows neither overlap nor leave a gap.
        /// </summary>
        private static IDbCommand GetDbCommandChangedExternalReferenceNumbers(IRagDbConnection connection,
            DateTime from,
            DateTime to)
        {
            return connection.CreateParametrizedCommand(
                $@"SELECT AutoRel, MasterArt, MasterLink, AZArt, AZ
                   FROM Aktenzeichen 
                   WHERE LastChangeDate > :FromTime AND LastChangeDate <= :ToTime;",
                new RagRequestParam("FromTime", DbType.DateTime, from),
                new RagRequestParam("ToTime", DbType.DateTime, to));
        }

        /// <summary>
        /// Finds, for each matching AZ, the dossier id, its dossier type and the reference number
        /// type. Errors are logged and rethrown.
        /// </summary>
        private List<DossierInfo> GetDossierInfoForExRefNumbers(User user, List<string> exRefNumbers)
        {
            try
            {
                var dossierInfos = new List<DossierInfo>();

                var dossierTypes = DossierUserRightsHelper.GetAccessibleDossierTypes(user);

                // If the user may see no dossier type, or no numbers were passed, the method
                // returns an empty list without querying.
                if (dossierTypes.Any() && exRefNumbers.Any())
                {
                    using var dataAccess = DI.Resolve<IRagDataAccess>();
                    using var connection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);
                    // The doubled braces in the interpolated string leave a literal {0} in the
                    // SQL. RagRequestParamHelper fills that placeholder from exRefNumbers.
                    using var command = RagRequestParamHelper.GetParametrizedCommand(connection, 
                        $@"SELECT MasterLink, MasterArt, AZArt  
                           FROM {ExRefNrCacheTableName}
                           WHERE AZ IN ({{0}})", exRefNumbers);

                    command.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");

                    DataTable dataTable;
                    IDbTransaction transaction = null;
                    // The read section covers only the query. EndRead in finally releases it on
                    // failure before the exception is rethrown.
                    BeginRead();
                    try
                    {
                        dataTable = connection.LoadDataTable(command, transaction);
                        transaction?.Commit();
                    }
                    catch (Exception ex)
                    {
                        DI.Resolve<NLog.ILogger>().Error(ex);
                        transaction?.Rollback();
                        throw;
                    }
                    finally
                    {
                        EndRead();
                    }

                    // Rows are turned into DossierInfo only after the lock is released, keeping
                    // the locked section short. Only the user's accessible dossier types are kept.
                    dossierInfos.AddRange(dataTable.Rows.Cast<DataRow>().Select(dr => DataRowToDossierInfo(dr))
                        .Where(info => dossierTypes.Contains(info.Type)));
                }
                
                return dossierInfos;
            }
            catch (Exception ex)
            {
                DI.Resolve<NLog.ILogger>().Error(ex, "Error getting dossier ids for external reference numbers.");
                throw;
            }
        }

        /// <summary>
        /// Builds a DossierInfo from one lookup row. MasterArt is turned back into a DossierType,
        /// and AZArt is cast to ExternalReferenceNumberType.
        /// </summary>
        private static DossierInfo DataRowToDossierInfo(DataRow dtRow)
        {
            return new DossierInfo()
            {
                Id = dtRow.Field<Guid>("MasterLink"),
                Type = DossierTypeHelper.MasterArtToDossierType(dtRow.Field<int>("MasterArt")),
                ExRefNrType = (GlobalConstants.ExternalReferenceNumberType)dtRow.Field<int>("AZArt")
            };
        }
    }
}
