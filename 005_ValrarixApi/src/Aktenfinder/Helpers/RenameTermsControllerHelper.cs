/*
 * Manages rename terms, which are key/value pairs held in a cache that is checked and changed
 * first; each change is then written to the RenameTerms table in its own transaction. Add and
 * Update fall back to inserting when the key is absent, and Remove does nothing for unknown keys.
 * If an insert fails, the new term is removed from the cache again. Database errors are rolled
 * back, logged and rethrown to the caller.
 */
using System.Data;
using Valrarix.Api.Interfaces;
using Valrarix.Components.DataAccess;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.DataTransfer.Models;
using NLog;

namespace Valrarix.Api.Aktenfinder.Helpers;

public class RenameTermsControllerHelper
{
    private const string RenameTermsTableName = "RenameTerms";

    /// <summary>
    /// Reads only the cache, never the database.
    /// </summary>
    public Dictionary<string, string> GetAll()
    {
        return DI.Resolve<IRenameTermsCacheAdmin>().GetAll();
    }

    public void Add(KeyValuePair<string, string> toAdd)
    {
        // An existing key is left as it is: the value in toAdd is not written, and the method
        // returns without any signal.
        if (DI.Resolve<IRenameTermsCacheAdmin>().KeyExists(toAdd.Key)) return;
        AddRenameTerm(toAdd);
    }

    private static void AddRenameTerm(KeyValuePair<string, string> toAdd)
    {
        DI.Resolve<IRenameTermsCacheAdmin>().Add(toAdd);
        // If the insert throws, the new term is taken out of the cache again and the exception
        // reaches the caller.
        try
        {
            AddRenameTermToDb(toAdd);
        }
        catch
        {
            DI.Resolve<IRenameTermsCacheAdmin>().Remove(toAdd.Key);
            throw;
        }
    }

    private static void AddRenameTermToDb(KeyValuePair<string, string> toAdd)
    {
        using IRagDataAccess ragDataAccess = DI.Resolve<IRagDataAccess>();
        using var connection = ragDataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext());
        using IDbTransaction transaction = connection.BeginTransaction();
        try
        {
            // Each insert gets a fresh Guid as AutoRel, so the key itself is not what makes a row
            // distinct; the KeyExists check in Add keeps a key from being inserted twice through
            // that path.
            var ragRequestParams = new[]
                                       {
                                           new RagRequestParam("AutoRel", DbType.Guid, Guid.NewGuid()),
                                           new RagRequestParam("Key", DbType.String, toAdd.Key),
                                           new RagRequestParam("Inhalt", DbType.String, toAdd.Value)
                                       };
            // Key and value are bound as ':'-prefixed parameters, so their text never becomes part
            // of the SQL statement.
            var sql = @"INSERT INTO RenameTerms (AutoRel, Key, Inhalt)
                           VALUES (:AutoRel, :Key, :Inhalt);";
            var command = connection.CreateParametrizedCommand(sql, ragRequestParams);
            connection.ExecuteNonQuery(command, transaction);
            transaction.Commit();
        }
        catch (Exception exception)
        {
            // Rollback discards the uncommitted insert, while the cache entry is removed by the
            // catch in AddRenameTerm after this rethrow.
            transaction.Rollback();
            DI.Resolve<ILogger>().Error(exception, "Error creating new rename term.");
            throw;
        }
    }

    public void Update(RenameTermUpdateRequest renameTermUpdateRequest)
    {
        // An unknown old key turns the update into an insert; for example, updating "A" to "B"
        // when "A" is not cached adds the new pair as a fresh term.
        if (!DI.Resolve<IRenameTermsCacheAdmin>().KeyExists(renameTermUpdateRequest.OldKeyValuePair.Key))
        {
            AddRenameTerm(renameTermUpdateRequest.NewKeyValuePair);
            return;
        }

        // The cache is updated first; if UpdateRenameTermInDb throws, the exception reaches the
        // caller with the cache already holding the new pair.
        DI.Resolve<IRenameTermsCacheAdmin>().Update(renameTermUpdateRequest.OldKeyValuePair, renameTermUpdateRequest.NewKeyValuePair);
        UpdateRenameTermInDb(renameTermUpdateRequest);
    }

    private void UpdateRenameTermInDb(RenameTermUpdateRequest renameTermUpdateRequest)
    {
        using IRagDataAccess ragDataAccess = DI.Resolve<IRagDataAccess>();
        using var connection = ragDataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext());
        using IDbTransaction transaction = connection.BeginTransaction();
        try
        {
            var ragRequestParams = new[]
                                       {
                                           new RagRequestParam("OldKey", DbType.String, renameTermUpdateRequest.OldKeyValuePair.Key),
                                           new RagRequestParam("NewKey", DbType.String, renameTermUpdateRequest.NewKeyValuePair.Key),
                                           new RagRequestParam("NewValue", DbType.String, renameTermUpdateRequest.NewKeyValuePair.Value),
                                       };
            // Rows are matched by the old key, so renaming the key and changing the value happen
            // in one statement; the affected-row count is not checked.
            var sql = @"UPDATE RenameTerms
                           SET Key = :NewKey, Inhalt = :NewValue
                           WHERE Key = :OldKey";
            var command = connection.CreateParametrizedCommand(sql, ragRequestParams);
            connection.ExecuteNonQuery(command, transaction);
            transaction.Commit();
        }
        catch (Exception exception)
        {
            transaction.Rollback();
            DI.Resolve<ILogger>().Error(exception, "Error updating rename term.");
            throw;
        }
    }

    public void Remove(string key)
    {
        // Unknown keys return before the database is touched.
        if (!DI.Resolve<IRenameTermsCacheAdmin>().KeyExists(key)) return;
        // The cache entry is removed before the delete runs, and it stays removed if the delete
        // throws.
        DI.Resolve<IRenameTermsCacheAdmin>().Remove(key);
        RemoveRenameTermFromDb(key);
    }

    private void RemoveRenameTermFromDb(string key)
    {
        using IRagDataAccess ragDataAccess = DI.Resolve<IRagDataAccess>();
        using var connection = ragDataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext());
        using IDbTransaction transaction = connection.BeginTransaction();
        try
        {
            var ragRequestParams = new[]
                                       {
                                           new RagRequestParam("Key", DbType.String, key),
                                       };
            // Deletes every row that carries this key, not just one.
            var sql = @"DELETE FROM RenameTerms
                           WHERE Key = :Key";
            var command = connection.CreateParametrizedCommand(sql, ragRequestParams);
            connection.ExecuteNonQuery(command, transaction);
            transaction.Commit();
        }
        catch (Exception exception)
        {
            // The delete is rolled back, then logged and rethrown to the caller.
            transaction.Rollback();
            DI.Resolve<ILogger>().Error(exception, "Error updating rename term.");
            throw;
        }
    }
}
