/*
 * Mirrors the rename terms, pairs of Key and Inhalt strings read from the RenameTerms table of the
 * application database, into the RenameTermsCache table of the MemoryShared database, and serves
 * reads and edits from there. InitializeCacheTable, ClearCacheTable and the two load overrides
 * build, empty and fill the table. The bulk path reads every source row into a dictionary and
 * writes it back in parallel chunks. Reads run between BeginRead and EndRead, while Add, Update
 * and Remove each hold the write lock of CacheLock around their single statement. Every operation
 * resolves its own data access object and connection.
 */
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Api.Helpers;
using Valrarix.Api.Interfaces;
using Valrarix.Components.DataAccess;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Valrarix.Api.Caches
{
    internal class RenameTermsCache : MemoryTableBaseCache<KeyValuePair<string, string>>, IRenameTermsCacheAdmin, IRenameTermsCache
    {
        /// <summary>
        /// Fixed name used by ClearCacheTable, LoadDataFromList, GetCacheTableName and every query
        /// below, whatever name InitializeCacheTable or LoadDataFromDb were given.
        /// </summary>
        private const string RenameTermsCacheTableName = "RenameTermsCache";
        /// <summary>
        /// Drops the table first so a rebuild always starts empty with the current schema;
        /// tableName is spliced into the SQL text, so it must be a plain table name. Both columns
        /// are NOT NULL and capped at 240 characters, so null or longer keys or values make later
        /// inserts fail.
        /// </summary>
        public override void InitializeCacheTable(string tableName, bool withSearchIndices)
        {
            using (var dataAccess = DI.Resolve<IRagDataAccess>())
            {
                var dbConnection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);
                var sql = $"DROP TABLE IF EXISTS {tableName}";
                dbConnection.ExecuteNonQuery(sql);
                sql = $@"CREATE TABLE {tableName}
                              (Key VARCHAR(240) NOT NULL,
                               Inhalt VARCHAR(240) NOT NULL);";
                dbConnection.ExecuteNonQuery(sql);
            }
        }

        /// <summary>
        /// Empties the fixed RenameTermsCache table rather than a table passed in, keeps its
        /// schema, and takes no lock of its own.
        /// </summary>
        public override void ClearCacheTable()
        {
            using (var dataAccess = DI.Resolve<IRagDataAccess>())
            {
                var dbConnection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);
                dbConnection.ExecuteNonQuery("Delete from RenameTermsCache");
            }
        }

        /// <summary>
        /// Copies every row of RenameTerms from the application database into targetTableName,
        /// which may differ from the fixed cache table.
        /// </summary>
        public override void LoadDataFromDb(string targetTableName)
        {
            LoadAllTerms(targetTableName);
        }

        /// <summary>
        /// Unlike LoadDataFromDb, list entries always go to the fixed cache table, and they are
        /// appended to whatever rows it already holds.
        /// </summary>
        public override void LoadDataFromList(IEnumerable<KeyValuePair<string, string>> entries)
        {
            WriteEntriesToCache(entries, RenameTermsCacheTableName);
        }

        private static void LoadAllTerms(string targetTableName)
        {
            using (DI.Resolve<IRagDataAccess>())
            {
                var entries = GetAllTerms();

                WriteEntriesToCache(entries, targetTableName);
            }
        }

        /// <summary>
        /// Reads the whole source table in one query, with the command timeout taken from the
        /// long-running setting, and maps the rows to a dictionary. Any failure is logged and
        /// rethrown with its stack trace intact.
        /// </summary>
        private static Dictionary<string, string> GetAllTerms()
        {
            using var dataAccess = DI.Resolve<IRagDataAccess>();
            IRagDbConnection dbConnection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.AppDb);
            IDbCommand dbCommand = CreateDbCommandAllTerms(dbConnection);
            dbCommand.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");

            IDbTransaction transaction = null;

            try
            {
                using (var dataTableResult = dbConnection.LoadDataTable(dbCommand, transaction))
                {
                    transaction?.Commit();
                    return DataTableService.MapDataTableToDictionary(dataTableResult);
                }
            }
            catch (Exception ex)
            {
                var logger = DI.Resolve<ILogger>();
                logger.Error(ex);
                transaction?.Rollback();
                throw;
            }
        }

        private static IDbCommand CreateDbCommandAllTerms(IRagDbConnection connection)
        {
            return connection.CreateCommand(@"SELECT Key, Inhalt FROM RenameTerms");
        }

        /// <summary>
        /// Splits entries into arrays of at most 250 and inserts them concurrently, each chunk on
        /// its own data access object and connection, so no connection is shared between threads.
        /// For 600 entries that gives chunks of 250, 250 and 100, and the order in which they reach
        /// the table is not fixed. If one chunk throws, Parallel.ForEach reports it as an
        /// AggregateException, and other chunks may already have been written.
        /// </summary>
        private static void WriteEntriesToCache(IEnumerable<KeyValuePair<string, string>> entries,
             string targetTableName)
        {
            Parallel.ForEach(entries.Chunk(250), terms =>
            {
                using (var dataAccess = DI.Resolve<IRagDataAccess>())
                using (var connection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared))
                {
                    InsertRenameTermsChunkToTable(targetTableName, connection, terms);
                }
            });
        }

        /// <summary>
        /// Prepares the INSERT once and reuses it for the whole chunk, refilling the shared
        /// parameter list before each execute, so the rows of one chunk go in one after another. A
        /// failing row stops the chunk: rows before it are not undone here, and the error is logged
        /// and rethrown.
        /// </summary>
        private static void InsertRenameTermsChunkToTable(string targetTableName, IRagDbConnection connection, KeyValuePair<string, string>[] terms,
            IDbTransaction transaction = null)
        {
            using (var command = connection.CreateParametrizedCommand($@"INSERT INTO {targetTableName} (Key, Inhalt)
                       Values(:Key, :Inhalt)",
                new RagRequestParam[]
                {
                    new RagRequestParam("Key", DbType.String, null),
                    new RagRequestParam("Inhalt", DbType.String, null)
                },
                out var parameterList))
            {
                command.Prepare();
                try
                {
                    foreach (var entry in terms)
                    {
                        FillParameterList(parameterList, entry);
                        connection.ExecuteNonQuery(command, transaction);
                    }
                }
                catch (Exception ex)
                {
                    var logger = DI.Resolve<ILogger>();
                    logger.Log(LogLevel.Error, ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Overwrites both values of the prepared command's parameters in place; the names must
        /// match those declared in InsertRenameTermsChunkToTable, or the lookup fails.
        /// </summary>
        private static void FillParameterList(IRagCommandParameterList parameterList, KeyValuePair<string, string> keyValuePair)
        {
            parameterList["Key"].Value = keyValuePair.Key;
            parameterList["Inhalt"].Value = keyValuePair.Value;
        }

        public override string GetCacheTableName()
        {
            return RenameTermsCacheTableName;
        }

        /// <summary>
        /// Builds the dictionary from one SELECT over the fixed table. The read side is entered
        /// only after the connection and command exist, and the finally block makes EndRead run
        /// even when the query throws.
        /// </summary>
        public Dictionary<string, string> GetAll()
        {
            using var dataAccess = DI.Resolve<IRagDataAccess>();
            using var dbConnection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);

            using var command = dbConnection.CreateCommand(@"SELECT Key, Inhalt 
                       FROM RenameTermsCache;");

            IDbTransaction transaction = null;

            BeginRead();
            try
            {
                using (var dataTableResult = dbConnection.LoadDataTable(command, transaction))
                {
                    transaction?.Commit();
                    return DataTableService.MapDataTableToDictionary(dataTableResult);
                }
            }
            catch (Exception ex)
            {
                var logger = DI.Resolve<ILogger>();
                logger.Error(ex);
                transaction?.Rollback();
                throw;
            }
            finally
            {
                EndRead();
            }
        }

        /// <summary>
        /// Inserts one pair without checking for an existing key, so calling it twice with the same
        /// key leaves two rows. The command is built before the write lock is taken, so only its
        /// execution is serialized against Update and Remove.
        /// </summary>
        public void Add(KeyValuePair<string, string> toAdd)
        {
            using var dataAccess = DI.Resolve<IRagDataAccess>();
            var dbConnection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);
            var parameters = new RagRequestParam[]
            {
                new("Key", DbType.String, toAdd.Key),
                new("Inhalt", DbType.String, toAdd.Value)
            };

            var command = dbConnection.CreateParametrizedCommand(@"INSERT INTO RenameTermsCache (Key, Inhalt)
                       VALUES (:Key, :Inhalt);",
                parameters);

            IDbTransaction transaction = null;

            CacheLock.EnterWriteLock();

            try
            {
                dbConnection.ExecuteNonQuery(command);
                transaction?.Commit();
            }
            catch (Exception ex)
            {
                var logger = DI.Resolve<ILogger>();
                logger.Error(ex, "Error in " + GetType().Name + "." +
                                 nameof(Add) + ": ");
                transaction?.Rollback();
                throw;
            }
            finally
            {
                CacheLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Counts the rows whose Key equals key while holding the read side: two rows for the key
        /// give 2 and true, and no row gives 0 and false.
        /// </summary>
        public bool KeyExists(string key)
        {
            using (var dataAccess = DI.Resolve<IRagDataAccess>())
            using (var dbConnection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared))
            {
                var parameters = new RagRequestParam[]
                {
                    new("Key", DbType.String, key)
                };

                using (var dbCommand = dbConnection.CreateParametrizedCommand(@"SELECT COUNT(Key) 
                       FROM RenameTermsCache
                       WHERE Key = :Key;",
                    parameters))
                {
                    IDbTransaction transaction = null;

                    BeginRead();
                    try
                    {
                        var count = dbConnection.ExecuteScalar(dbCommand);
                        transaction?.Commit();
                        return count > 0;
                    }
                    catch (Exception ex)
                    {
                        var logger = DI.Resolve<ILogger>();
                        logger.Error(ex);
                        transaction?.Rollback();
                        throw;
                    }
                    finally
                    {
                        EndRead();
                    }
                }
            }
        }

        /// <summary>
        /// Rows are matched by the old key alone, and the old value plays no part. Every row with
        /// that key receives the new key and value, and a key that matches nothing changes nothing.
        /// </summary>
        public void Update(KeyValuePair<string, string> oldKeyValuePair, KeyValuePair<string, string> newKeyValuePair)
        {
            using var dataAccess = DI.Resolve<IRagDataAccess>();
            var dbConnection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);

            var parameters = new RagRequestParam[]
            {
                new("OldKey", DbType.String, oldKeyValuePair.Key),
                new("NewKey", DbType.String, newKeyValuePair.Key),
                new("NewValue", DbType.String, newKeyValuePair.Value)
            };

            var command = dbConnection.CreateParametrizedCommand(@"UPDATE RenameTermsCache
                       SET Key = :NewKey, Inhalt = :NewValue
                       WHERE Key = :OldKey",
                parameters);

            IDbTransaction transaction = null;

            CacheLock.EnterWriteLock();

            try
            {
                dbConnection.ExecuteNonQuery(command);
                transaction?.Commit();
            }
            catch (Exception ex)
            {
                var logger = DI.Resolve<ILogger>();
                logger.Error(ex, "Error in " + GetType().Name + "." +
                                 nameof(Update) + ": ");
                transaction?.Rollback();
                throw;
            }
            finally
            {
                CacheLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Deletes every row carrying key while holding the write lock; a key that is absent
        /// deletes nothing.
        /// </summary>
        public void Remove(string key)
        {
            using var dataAccess = DI.Resolve<IRagDataAccess>();
            var dbConnection = dataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.MemoryShared);
            var parameters = new RagRequestParam[]
            {
                new("Key", DbType.String, key)
            };

            var command = dbConnection.CreateParametrizedCommand(@"DELETE FROM RenameTermsCache
                       WHERE Key = :Key",
                parameters);

            IDbTransaction transaction = null;

            CacheLock.EnterWriteLock();

            try
            {
                dbConnection.ExecuteNonQuery(command);
                transaction?.Commit();
            }
            catch (Exception ex)
            {
                var logger = DI.Resolve<ILogger>();
                logger.Error(ex, "Error in " + GetType().Name + "." +
                                 nameof(Remove) + ": ");
                transaction?.Rollback();
                throw;
            }
            finally
            {
                CacheLock.ExitWriteLock();
            }
        }
    }
}
