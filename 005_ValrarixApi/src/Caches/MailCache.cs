/*
 * Keeps mail item rows (AutoRel, Hash, dates, sender, subject) in a table under the MemoryShared
 * database alias, so callers can check by hash whether a mail was already imported and get its
 * AutoRel. InitializeCacheTable drops and recreates the table with an index on Hash and starts the
 * shared stopwatch. LoadDataFromDb then reads every MailItem row from the RagShared alias, maps
 * the rows to Mail models, inserts them in parallel chunks of 250, and logs the elapsed time. Add
 * and GetMailItemAutoRelForMailHash call Init first when IsInitialized is false. Lookups run
 * between BeginRead and EndRead, and Add's insert runs under the write lock of CacheLock.
 */
using NLog;
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Api.Helpers;
using Valrarix.Api.Interfaces;
using Valrarix.Api.Models.Mails;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.Components.DataAccess;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.DataTransfer.Models.DTOs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;

namespace Valrarix.Api.Caches
{
    internal class MailCache : MemoryTableBaseCache<Mail>, IMailCacheAdmin, IMailCache
    {
        /// <summary>
        /// Fixed table name. ClearCacheTable, IsMailImported, Add, GetMailItemAutoRelForMailHash
        /// and LoadDataFromList use it, whatever tableName is passed to InitializeCacheTable or
        /// LoadDataFromDb.
        /// </summary>
        private const string MailCacheTableName = "MailCache";
        /// <summary>
        /// Read once for the type. When true, GetAllMails runs an extra COUNT(*) over MailItem
        /// before loading, so the expected row count can be logged.
        /// </summary>
        private static readonly bool AdvancedCacheLogging = AppSettingsReader.GetBoolValue("Caches:AdvancedLogging");
        /// <summary>
        /// Started in InitializeCacheTable and stopped in LoadAllMails, so the logged time covers
        /// table creation, the database read and every chunk insert.
        /// </summary>
        private readonly Stopwatch _stopwatch = new Stopwatch();

        public override void InitializeCacheTable(string tableName, bool withSearchIndices)
        {
            // The matching Stop is in LoadAllMails, so the timing is only logged once
            // LoadDataFromDb runs after this method.
            _stopwatch.Start();

            using (var dataAccess = DI.Resolve<IRagDataAccess>())
            using (var connection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared))
            {
                // Dropping first lets initialization run again on an existing table, at the cost
                // of losing every cached row. tableName is placed straight into the SQL text, so
                // it must be a valid table identifier.
                var sql = $"DROP TABLE IF EXISTS {tableName}";
                connection.ExecuteNonQuery(sql);

                // The columns match the SELECT in CreateDbCommandAllMails and the insert
                // parameters. The primary key makes a second row with the same AutoRel fail, and
                // the Hash index serves the WHERE Hash = :Hash lookups.
                sql = $@"CREATE TABLE {tableName}
                              (AutoRel GUID NOT NULL PRIMARY KEY, 
                              Hash VARCHAR(64),
                              CreateDate DATETIME,
                              CreateUser VARCHAR(200),
                              SenderName VARCHAR(255),
                              SentOn DATETIME,
                              ReceivedTime DATETIME,
                              Subject VARCHAR(1000));
                            CREATE INDEX IX_{tableName}_Hash
                            ON {tableName} (Hash)";
                connection.ExecuteNonQuery(sql);
            }
        }

        public override void ClearCacheTable()
        {
            using (var dataAccess = DI.Resolve<IRagDataAccess>())
            using (var connection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared))
            {
                // Removes the rows but keeps the table and its index, and always targets MailCache
                // rather than a caller-supplied name.
                connection.ExecuteNonQuery("Delete from MailCache");
            }
        }

        public override void LoadDataFromDb(string targetTableName)
        {
            LoadAllMails(targetTableName);
        }

        private void LoadAllMails(string targetTableName)
        {
            using (var dataAccess = DI.Resolve<IRagDataAccess>())
            {

                // GetAllMails builds the full list in memory before the first insert starts.
                WriteEntriesToCache(GetAllMails(), targetTableName);


                // Logged under the fixed MailCache name even when targetTableName differs.
                _stopwatch.Stop();
                CacheLoggingHelper.LogElapsedTimeCacheInit(MailCacheTableName, _stopwatch.ElapsedMilliseconds);

            }
        }

        private static List<Mail> GetAllMails()
        {
            var mails = new List<Mail>();
            
            using (var dataAccess = DI.Resolve<IRagDataAccess>())
            using (var connection = dataAccess.GetNexusDbConnection(
                       DbContextHelper.GetDefaultContext(), RagDbAliasType.RagShared))
            {
                // Reads from the RagShared database, while the cache table lives under the
                // MemoryShared alias.
                var command = CreateDbCommandAllMails(connection);
                command.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");

                IDbTransaction? transaction = null;

                try
                {
                    // When advanced logging is off, -1 is logged instead, which saves a full count
                    // query on the source table.
                    var rowCount = AdvancedCacheLogging ? GetRowCountAllMails(connection) : -1;
                    CacheLoggingHelper.LogCacheInit(MailCacheTableName, rowCount);
                    
                    using (var dataTableLocal = connection.LoadDataTable(command, transaction))
                    {
                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                        
                        // rowCount is reused to hold the number of rows actually loaded; this can
                        // differ from the earlier COUNT(*) if MailItem changed in between.
                        rowCount = dataTableLocal.Rows.Count;
                        CacheLoggingHelper.LogCacheDbProgress(MailCacheTableName, rowCount);
                        
                        // DataTableService does the mapping, so a column added to the SELECT only
                        // reaches Mail if that mapper reads it.
                        mails.AddRange(DataTableService.MapDataTableToMails(dataTableLocal));
                        CacheLoggingHelper.LogCacheDbRowsToModelProgress(MailCacheTableName, rowCount);
                    }
                }
                catch (Exception exception)
                {
                    // The exception is logged and rethrown, so the caller sees the original error
                    // and no partial list is returned.
                    DI.Resolve<ILogger>().Error(exception);
                    if (transaction != null)
                    {
                        transaction.Rollback();
                    }

                    throw;
                }


                return mails;
            }
        }

        /// <summary>
        /// Only called when AdvancedCacheLogging is true. It uses the same long-running timeout as
        /// the main load, because the count scans the whole MailItem table.
        /// </summary>
        private static long GetRowCountAllMails(IRagDbConnection connection)
        {
            using (var command = connection.CreateCommand("SELECT COUNT(*) FROM MailItem;"))
            {
                command.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");
                
                try
                {
                    return connection.ExecuteScalar(command);
                }
                catch (Exception ex)
                {
                    DI.Resolve<ILogger>().Error(ex, "Error getting row count of MailCache entries.");
                    throw;
                }
            }
        }

        private static IDbCommand CreateDbCommandAllMails(IRagDbConnection connection)
        {
            // No WHERE clause, so every MailItem row is loaded. The column order matches the cache
            // table's definition.
            return connection.CreateCommand(@"SELECT AutoRel, Hash, CreateDate, CreateUser, SenderName, SentOn, ReceivedTime, Subject
                   FROM MailItem");
        }

        private static void WriteEntriesToCache(IEnumerable<Mail> entries, string targetTableName)
        {
            // Chunk(250) splits the entries; for example, 1,001 mails become chunks of 250, 250,
            // 250, 250 and 1. Each chunk opens its own MemoryShared connection, so chunks can run
            // at the same time. Parallel.ForEach returns only after every chunk has finished, and
            // a failing chunk surfaces as an AggregateException while other chunks may already be
            // inserted. These inserts do not take CacheLock.
            Parallel.ForEach(entries.Chunk(250), (mails) =>
            {
                using (var dataAccess = DI.Resolve<IRagDataAccess>())
                using (var connection = dataAccess.GetNexusDbConnection(
                           DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared))
                {
                    InsertMailsChunkToTable(targetTableName, connection, mails);
                }
            });
        }

        private static void InsertMailsChunkToTable(string targetTableName, IRagDbConnection connection,
            IEnumerable<Mail> mails, IDbTransaction? transaction = null)
        {
            // The parameter names must match the :placeholders in the INSERT and the keys used in
            // FillParameterList.
            var parameters = new[] {new RagRequestParam("AutoRel", DbType.Guid),
                new RagRequestParam("Hash", DbType.String),
                new RagRequestParam("CreateDate", DbType.DateTime),
                new RagRequestParam("CreateUser", DbType.String),
                new RagRequestParam("SenderName", DbType.String),
                new RagRequestParam("SentOn", DbType.DateTime),
                new RagRequestParam("ReceivedTime", DbType.DateTime),
                new RagRequestParam("Subject", DbType.String)};

            // One command per chunk. The out parameterList holds the bound parameters, which are
            // overwritten for each row rather than rebuilt.
            var command = connection.CreateParametrizedCommand(
                $@"INSERT INTO {targetTableName} (AutoRel, Hash, CreateDate, CreateUser, SenderName, SentOn, ReceivedTime, Subject)
                       Values(:AutoRel, :Hash, :CreateDate, :CreateUser, :SenderName, :SentOn, :ReceivedTime, :Subject)",
                parameters, out var parameterList);
            
            using (command)
            {
                // Prepared once, then executed once per mail with new parameter values.
                command.Prepare();
                try
                {
                    // Rows are inserted one by one. WriteEntriesToCache passes no transaction, so
                    // if a row fails, the chunk's earlier rows stay in the table.
                    foreach (var mail in mails)
                    {
                        FillParameterList(parameterList, mail);
                        connection.ExecuteNonQuery(command, transaction);
                    }
                }
                catch (Exception ex)
                {
                    DI.Resolve<ILogger>().Log(LogLevel.Error, ex);
                    throw;
                }
            }
        }

        // ReSharper disable once SuggestBaseTypeForParameter
        private static void FillParameterList(IRagCommandParameterList parameterList, Mail item)
        {
            // All eight values are set for every row, so nothing carries over from the previous
            // mail.
            parameterList["AutoRel"].Value = item.AutoRel;
            parameterList["Hash"].Value = item.Hash;
            parameterList["CreateDate"].Value = item.CreateDate;
            parameterList["CreateUser"].Value = item.CreateUser;
            parameterList["SenderName"].Value = item.SenderName;
            parameterList["SentOn"].Value = item.SentOn;
            parameterList["ReceivedTime"].Value = item.ReceivedTime;
            parameterList["Subject"].Value = item.Subject;
        }

        public override void LoadDataFromList(IEnumerable<Mail> entries)
        {
            // Writes to the fixed MailCache table and does not touch the stopwatch. The caller
            // must make sure the table already exists and that the entries' AutoRel values are not
            // already present.
            WriteEntriesToCache(entries, MailCacheTableName);
        }

        public override string GetCacheTableName()
        {
            return MailCacheTableName;
        }


        /// <summary>
        /// Check if a mail with the given hash is already imported
        /// </summary>        
        /// <param name="mailHash">The Hash that identies a mail item uniquely</param>
        /// <returns>TRUE when it's already imported</returns>
        public bool IsMailImported(string mailHash)
        {
            // COUNT(Hash) is compared against zero, so duplicate hashes in the table still answer
            // true. Unlike Add, this method does not call Init first.
            long count;
            using (var dataAccess = DI.Resolve<IRagDataAccess>())
            using (var connection = dataAccess.GetNexusDbConnection(
                       DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared))
            {
                var parameters = new[] { new RagRequestParam("Hash", DbType.String, mailHash) };

                var cmd = connection.CreateParametrizedCommand(
                    $@"SELECT COUNT(Hash) 
                       FROM MailCache
                       WHERE Hash = :Hash;", parameters);
                using (cmd)
                {
                    IDbTransaction? transaction = null;
                    // EndRead is in the finally block, so the read section is left even when the
                    // query throws.
                    BeginRead();

                    try
                    {
                        count = connection.ExecuteScalar(cmd);
                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }
                    catch (Exception exception)
                    {
                        DI.Resolve<ILogger>().Error(exception);

                        if (transaction != null)
                        {
                            transaction.Rollback();
                        }

                        throw;
                    }
                    finally
                    {
                        EndRead();
                    }
                }
            }

            return count > 0;
        }

        public Tuple<bool, Guid?> Add(User user, EmailDto mail, DateTime dateTimeNow)
        {
            // The new GUID is created up front but only stored and returned when the mail is not
            // already cached.
            var autoRel = Guid.NewGuid();
            // Make sure cache is initialized before writing to it
            if (!IsInitialized)
            {
                Init();
            }

            // mail.Id serves as the Hash. For a known mail the result is (true, existing AutoRel)
            // and nothing is inserted.
            if (IsMailImported(mail.Id))
            {
                return new Tuple<bool, Guid?>(true, GetMailItemAutoRelForMailHash(mail.Id));
            }

            using (var dataAccess = DI.Resolve<IRagDataAccess>())
            using (var connection = dataAccess.GetNexusDbConnection(
                       DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared))
            {
                var parameters = new[]
                {
                    new RagRequestParam("AutoRel", DbType.Guid, autoRel),
                    new RagRequestParam("Hash", DbType.String, mail.Id),
                    new RagRequestParam("CreateDate", DbType.DateTime, dateTimeNow),
                    new RagRequestParam("CreateUser", DbType.String, user.Username),
                    new RagRequestParam("SenderName", DbType.String, mail.Sender),
                    new RagRequestParam("SentOn", DbType.DateTime, mail.DateSent),
                    new RagRequestParam("ReceivedTime", DbType.DateTime, mail.DateReceived),
                    new RagRequestParam("Subject", DbType.String, mail.Subject)
                };

                var cmd = connection.CreateParametrizedCommand(
                    $@"INSERT INTO MailCache (AutoRel, Hash, CreateDate, CreateUser, SenderName, SentOn, ReceivedTime, Subject)
                       Values(:AutoRel, :Hash, :CreateDate, :CreateUser, :SenderName, :SentOn, :ReceivedTime, :Subject)",
                    parameters);
                // Only the insert itself runs under the write lock; the duplicate check above uses
                // its own read section.
                CacheLock.EnterWriteLock();
                IDbTransaction? transaction = null;
                try
                {
                    connection.ExecuteNonQuery(cmd);

                    if (transaction != null)
                    {
                        transaction.Commit();
                    }
                }
                catch (Exception exception)
                {
                    DI.Resolve<ILogger>().Error(exception, $"Error in {this.GetType().Name}.{nameof(Add)}: ");

                    if (transaction != null)
                    {
                        transaction.Rollback();
                    }

                    throw;
                }
                finally
                {
                    // Released in finally, so a failed insert does not leave the write lock held.
                    CacheLock.ExitWriteLock();
                }
            }

            // false marks a newly inserted row, paired with the AutoRel just created.
            return new Tuple<bool, Guid?>(false, autoRel);
        }
        
        /// <summary>
        /// Returns null when no row has the hash. It calls Init when needed, so it can also be used
        /// before the first load.
        /// </summary>
        public Guid? GetMailItemAutoRelForMailHash(string mailHash)
        {
            // Make sure cache is initialized before reading from it
            if (!IsInitialized)
            {
                Init();
            }
            
            Guid? autoRel;
            using (var dataAccess = DI.Resolve<IRagDataAccess>())
            using (var connection = dataAccess.GetNexusDbConnection(
                       DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared))
            {
 

                var parameters = new[] {new RagRequestParam("Hash", DbType.String, mailHash)};

                var cmd = connection.CreateParametrizedCommand(
                    $@"SELECT AutoRel 
                      FROM MailCache
                      WHERE Hash = :Hash;", parameters);
                IDbTransaction? transaction = null;
                BeginRead();
                
                try
                {
                    using var dataTable = connection.LoadDataTable(cmd, transaction);

                    if (transaction != null)
                    {
                        transaction.Commit();
                    }

                    // Takes the AutoRel of the first returned row only. For example, an empty
                    // result gives null, and two rows with the same hash give the first one.
                    autoRel = dataTable.Rows.Count <= 0 ? null : dataTable.Rows[0].Field<Guid>("AutoRel");
                }
                catch (Exception exception)
                {
                    DI.Resolve<ILogger>().Error(exception, "Error getting MailItem AutoRel for mail hash.");

                    if (transaction != null)
                    {
                        transaction.Rollback();
                    }

                    throw;
                }
                finally
                {
                    EndRead();
                }
            }
            return autoRel;
        }
    }
}
