/*
 * Keeps an in-memory shared table of clerk-to-dossier assignments mirrored from an application
 * database table, and uses it to attach mailbox-recipient clerks to lawyer and notary dossiers.
 * InitializeCacheTable drops and recreates the table. LoadDataFromDb reads lawyer and notary rows
 * in parallel and writes them in chunks of 250 through prepared inserts, then records the source
 * row count. SetDossierClerks queries the cached table once per qualifying dossier between
 * BeginRead and EndRead. RefreshChangedItemsWithinTimeFrame calls RefreshCache when the source
 * reports rows changed in a time window or fewer rows than recorded. Loading and refreshing both
 * stop early unless LicensedScanMacs and LicensedWinMacs are both set.
 */
using System.Data;
using NLog;
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Api.Enums;
using Valrarix.Api.Helpers;
using Valrarix.Api.Interfaces;
using Valrarix.Components.DataAccess;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using Valrarix.DataTransfer.Enums;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Api.Caches
{
    internal class DossierClerkCache : MemoryTableBaseCache<DossierClerk>, IDossierClerkCacheAdmin, IDossierClerkCache
    {
        private const string DossierClerkCacheTableName = "DossierClerkCache";
        /// <summary>
        /// Static, so every instance shares it; it is set only after a full load in LoadDataFromDb.
        /// Until then it is 0, and HasDbRowCountChanged returns false because a row count cannot be
        /// negative.
        /// </summary>
        private static long _lastDbRowCount;

        public override void InitializeCacheTable(string tableName, bool withSearchIndices)
        {
            using var dataAccess = DI.Resolve<IRagDataAccess>();
            var connection = dataAccess.GetNexusDbConnection(RagProduct.RagEasy, RagDbAliasType.MemoryShared);

            // Dropping first lets the method run repeatedly; any rows already in the table are
            // lost.
            var dropSql = "DROP TABLE IF EXISTS " + tableName;
            connection.ExecuteNonQuery(dropSql);

            // The column names and order must match the insert in InsertDossierClerksChunkToTable
            // and the reads in DataRowToDossierClerk.
            var createSql = "CREATE TABLE " + tableName + @"
                              (Id GUID NOT NULL, 
                              DossierId GUID NOT NULL,
                              DossierType INT NOT NULL,
                              DossierClerkName VARCHAR(5) NOT NULL, 
                              IsMailboxRecipient BOOL);";

            connection.ExecuteNonQuery(createSql);
        }

        public override void ClearCacheTable()
        {
            using var dataAccess = DI.Resolve<IRagDataAccess>();
            using var connection = dataAccess.GetNexusDbConnection(RagProduct.RagEasy, RagDbAliasType.MemoryShared);
            // Clears the fixed cache table name, whatever table name was passed to
            // InitializeCacheTable or LoadDataFromDb.
            connection.ExecuteNonQuery("Delete from DossierClerkCache");
        }

        public override void LoadDataFromDb(string targetTableName)
        {
            var licenseInfo = DI.Resolve<ILicenseInfo>();
            // Without both licences the table is left as it is and the recorded row count is not
            // updated.
            if (!licenseInfo.LicensedScanMacs || !licenseInfo.LicensedWinMacs)
            {
                return;
            }
            LoadAllDossierClerks(targetTableName);

            _lastDbRowCount = GetCurrentDbRowCount();
        }

        public override void LoadDataFromList(IEnumerable<DossierClerk> entries)
        {
            // Unlike LoadDataFromDb, this always writes to the fixed cache table name.
            WriteEntriesToCache(entries, DossierClerkCacheTableName);
        }

        public override string GetCacheTableName()
        {
            return DossierClerkCacheTableName;
        }

        public void SetDossierClerks(List<Dossier> dossiers)
        {
            if (dossiers is null)
            {
                throw new ArgumentNullException(nameof(dossiers));
            }

            // An empty list is a no-op, while null throws.
            if (dossiers.Count == 0)
            {
                return;
            }

            // Only lawyer and notary dossiers are filled; dossiers of other types keep their
            // existing DossierClerks. Each qualifying dossier costs one query against the cache.
            var validDossiers = dossiers.Where(x => x.Type is DossierType.Lawyer or DossierType.Notary).ToList();
            foreach (var dossier in validDossiers)
            {
                dossier.DossierClerks = GetDossierClerksForDossier(dossier);
            }
        }

        private static void LoadAllDossierClerks(string targetTableName)
        {
            using var dataAccess = DI.Resolve<IRagDataAccess>();
            var licenseInfo = DI.Resolve<ILicenseInfo>();
            var contextExists = dataAccess.ContextExists(RagProduct.RagEasy);
            // A dossier type is loaded only when it is licensed and the RagEasy context exists.
            // Otherwise its branch gets an empty list and writes nothing.
            var searchLawyer = licenseInfo.LicensedWinMacsLawyerDossiers && contextExists;
            var searchNotary = licenseInfo.LicensedWinMacsNotaryDossiers && contextExists;

            // Both branches run their own source query and insert into the same target table at
            // the same time.
            Parallel.Invoke(() =>
                {
                    List<DossierClerk> entries = searchLawyer
                        ? GetAllDossierClerksForDossierType(DossierType.Lawyer, RagProduct.RagEasy)
                        : new List<DossierClerk>();
                    WriteEntriesToCache(entries, targetTableName);
                },
                () =>
                {
                    List<DossierClerk> entries = searchNotary
                        ? GetAllDossierClerksForDossierType(DossierType.Notary, RagProduct.RagEasy)
                        : new List<DossierClerk>();
                    WriteEntriesToCache(entries, targetTableName);
                }
            );
        }

        private static List<DossierClerk> GetAllDossierClerksForDossierType(DossierType type,
            RagProduct product)
        {
            var res = new List<DossierClerk>();
            using var dataAccess = DI.Resolve<IRagDataAccess>();
            var connection = dataAccess.GetNexusDbConnection(product, RagDbAliasType.AppDb);
            var command = CreateDbCommandAllDossierClerks(connection, type);
            command.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");
            // The transaction is never assigned, so the null-conditional Commit and Rollback calls
            // do nothing and the read runs without an explicit transaction.
            IDbTransaction transaction = null;
            try
            {
                using var dataTable = connection.LoadDataTable(command, transaction);
                transaction?.Commit();
                res.AddRange(DataTableService.MapDataTableToDossierClerks(dataTable));
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e);
                transaction?.Rollback();
                throw;
            }

            return res;
        }

        private static IDbCommand CreateDbCommandAllDossierClerks(IRagDbConnection connection, DossierType type)
        {
            // Postempfaenger is coalesced to false, so a null flag in the source becomes a
            // non-mailbox-recipient in the cache. The type number is embedded as an integer
            // literal from GetAktenArtForDossierType.
            return connection.CreateCommand($@"SELECT {Common.COLUMN_AUTOREL}, Aktenlink, AktenArt, SBKuerzel, Coalesce(Postempfaenger, false) As Postempfaenger
                   FROM {Common.TABLE_SACHBEARBEITERZUAKTE}  
                   WHERE AktenArt = {GetAktenArtForDossierType(type)}");
        }

        private static int GetAktenArtForDossierType(DossierType type)
        {
            // Lawyer maps to the Rechtsanwalt value and Notary to Notariat. Every other type maps
            // to -1, so the query matches only rows whose AktenArt is -1.
            return type switch
            {
                DossierType.Lawyer => (int)Aktenart.Rechtsanwalt,
                DossierType.Notary => (int)Aktenart.Notariat,
                DossierType.None => -1,
                DossierType.Miscellaneous => -1,
                _ => -1,
            };
        }

        private static void WriteEntriesToCache(
            IEnumerable<DossierClerk> entries,
            string targetTableName)
        {
            // Each chunk is inserted on its own connection in parallel. For 600 entries that gives
            // chunks of 250, 250 and 100, and the row order across chunks is not fixed. An empty
            // sequence yields no chunks and inserts nothing.
            Parallel.ForEach(entries.Chunk(250), clerks =>
            {
                using var dataAccess = DI.Resolve<IRagDataAccess>();
                using var connection = dataAccess.GetNexusDbConnection(RagProduct.RagEasy, RagDbAliasType.MemoryShared);
                InsertDossierClerksChunkToTable(targetTableName, connection, clerks);
            });
        }

        private static void InsertDossierClerksChunkToTable(string targetTableName,
            IRagDbConnection connection, IEnumerable<DossierClerk> dossierClerks,
            IDbTransaction transaction = null)
        {
            RagRequestParam[] reqParams =
            [
                new RagRequestParam("Id", DbType.Guid),
                new RagRequestParam("DossierId", DbType.Guid),
                new RagRequestParam("DossierType", DbType.Int32),
                new RagRequestParam("DossierClerkName", DbType.String),
                new RagRequestParam("IsMailboxRecipient", DbType.Boolean)
            ];

            // One prepared command per chunk is reused for every row; only the parameter values
            // change between executions.
            using var dbCommand = connection.CreateParametrizedCommand(
                "INSERT INTO " + targetTableName + @" (Id, DossierId, DossierType, DossierClerkName, IsMailboxRecipient)
                       Values(:Id, :DossierId, :DossierType, :DossierClerkName, :IsMailboxRecipient)",
                reqParams, out var parameterList);
            dbCommand.Prepare();

            try
            {
                foreach (var item in dossierClerks)
                {
                    FillParameterList(parameterList, item);
                    // Rows are inserted one at a time. A failure keeps the rows already inserted
                    // and is rethrown, and Parallel.ForEach surfaces it wrapped in an
                    // AggregateException.
                    connection.ExecuteNonQuery(dbCommand, transaction);
                }
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e);
                throw;
            }
        }

        private static void FillParameterList(IRagCommandParameterList parameterList, DossierClerk item)
        {
            parameterList["Id"].Value = item.Id;
            parameterList["DossierId"].Value = item.DossierId;
            // The dossier type is stored as its int value, matching the DossierType column and the
            // Masterart comparison in GetDossierClerksForDossier.
            parameterList["DossierType"].Value = item.DossierType;
            parameterList["DossierClerkName"].Value = item.Name;
            parameterList["IsMailboxRecipient"].Value = item.IsMailboxRecipient;
        }

        private List<DossierClerk> GetDossierClerksForDossier(Dossier dossier)
        {
            if (dossier is null)
            {
                throw new ArgumentNullException(nameof(dossier));
            }

            var res = new List<DossierClerk>();
            using var dataAccess = DI.Resolve<IRagDataAccess>();
            using var connection = dataAccess.GetNexusDbConnection(RagProduct.RagEasy, RagDbAliasType.MemoryShared);
            RagRequestParam[] reqParams =
            [
                new RagRequestParam("Masterart", DbType.Int32, dossier.MasterArt),
                new RagRequestParam("DossierId", DbType.Guid, dossier.Id)
            ];

            // The dossier's MasterArt is compared with the stored DossierType, so it must hold the
            // same AktenArt number that was cached. Only mailbox-recipient rows are returned.
            using var command = connection.CreateParametrizedCommand(@"SELECT * 
                           FROM DossierClerkCache
                           WHERE (DossierType = :Masterart AND DossierId = :DossierId AND IsMailboxRecipient = True);",
                reqParams);

            IDbTransaction transaction = null;
            // BeginRead is paired with EndRead in the finally block, so the read bracket is
            // released even when the query throws.
            BeginRead();
            try
            {
                var dtClerks = connection.LoadDataTable(command, transaction);
                transaction?.Commit();

                res.AddRange(dtClerks.Rows.Cast<DataRow>().Select(dr =>
                {
                    return DataRowToDossierClerk(dr);
                }));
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

            var mailBoxRecipients = res.Where(x => x.IsMailboxRecipient).ToList();

            return mailBoxRecipients;
        }

        private static DossierClerk DataRowToDossierClerk(DataRow dtRow)
        {
            // Field<T> with a non-nullable type throws on DBNull. The query reads only rows where
            // IsMailboxRecipient is true, so that column is never null here.
            return new DossierClerk
            {
                Id = dtRow.Field<Guid>("Id"),
                DossierId = dtRow.Field<Guid>("DossierId"),
                DossierType = dtRow.Field<int>("DossierType"),
                Name = dtRow.Field<string>("DossierClerkName"),
                IsMailboxRecipient = dtRow.Field<bool>("IsMailboxRecipient")
            };
        }

        public void RefreshChangedItemsWithinTimeFrame(DateTime from, DateTime to)
        {
            var licenseInfo = DI.Resolve<ILicenseInfo>();
            if (!licenseInfo.LicensedScanMacs || !licenseInfo.LicensedWinMacs)
            {
                return;
            }

            var changedEntries = GetChangedItemsWithinTimeFrame(from, to);
            // The check short-circuits: when changed rows exist, the row count query is skipped.
            // Either condition triggers a full RefreshCache rather than an update of single rows.
            if (changedEntries.Any() || HasDbRowCountChanged())
            {
                RefreshCache();
            }
        }

        private static bool HasDbRowCountChanged()
        {
            // Only a drop is detected, which catches deletions that the change-date query cannot
            // see. With a recorded 1000, a current 998 gives true and a current 1002 gives false.
            // The recorded value is not updated here.
            return _lastDbRowCount > GetCurrentDbRowCount();
        }

        private static long GetCurrentDbRowCount()
        {
            using var dataAccess = DI.Resolve<IRagDataAccess>();
            using var connection = dataAccess.GetNexusDbConnection(RagProduct.RagEasy, RagDbAliasType.AppDb);
            var command = connection.CreateCommand($"SELECT COUNT(Autorel) FROM {Common.TABLE_SACHBEARBEITERZUAKTE}");
            IDbTransaction transaction = null;
            try
            {
                var res = connection.ExecuteScalar(command, transaction);
                transaction?.Commit();
                return res;
            }
            catch (Exception ex)
            {
                DI.Resolve<ILogger>().Error(ex);
                transaction?.Rollback();
                throw;
            }
        }

        private static IEnumerable<DossierClerk> GetChangedItemsWithinTimeFrame(DateTime from, DateTime to)
        {
            var res = new List<DossierClerk>();
            using var dataAccess = DI.Resolve<IRagDataAccess>();
            var connection = dataAccess.GetNexusDbConnection(RagProduct.RagEasy, RagDbAliasType.AppDb);
            // Both bounds are inclusive, so a row changed exactly at from or at to counts as
            // changed.
            var command = connection.CreateParametrizedCommand(
                $@"SELECT {Common.COLUMN_AUTOREL}, Aktenlink, AktenArt, SBKuerzel, Coalesce(Postempfaenger, false) As Postempfaenger 
                       FROM {Common.TABLE_SACHBEARBEITERZUAKTE} 
                       WHERE LastChangeDate >= :fromDT and LastChangeDate <= :toDT",
                new[] { new RagRequestParam("fromDT", DbType.DateTime, from), new RagRequestParam("toDT", DbType.DateTime, to) });

            IDbTransaction transaction = null;
            try
            {
                using var dataTable = connection.LoadDataTable(command, transaction);
                transaction?.Commit();
                res.AddRange(DataTableService.MapDataTableToDossierClerks(dataTable));
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e);
                transaction?.Rollback();
                throw;
            }

            return res;
        }
    }
}
