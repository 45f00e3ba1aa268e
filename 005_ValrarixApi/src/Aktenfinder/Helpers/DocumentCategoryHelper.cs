/*
 * Attaches the document categories stored as global options of category 800 to dossiers. The list
 * is loaded from the database once and kept in a static field shared by every instance. All
 * dossiers of all calls therefore receive the same list object, and a change to it is seen
 * everywhere.
 */
using Valrarix.Api.Aktenfinder.Helpers;
using System.Collections.Generic;
using System.Data;
using Valrarix.Api.Util;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Api.Aktenfinder.Helpers;

public class DocumentCategoryHelper
{
    private static readonly object DocumentCategoryLock = new();
    private static List<DocumentCategory>? _documentCategories;

    public DocumentCategoryHelper()
    {
    }

    /// <summary>
    /// Sets the shared static cache, so the given list, or null to force a reload, affects every
    /// instance, not just this one.
    /// </summary>
    internal DocumentCategoryHelper(List<DocumentCategory>? categories)
    {
        _documentCategories = categories;
    }


    public List<Dossier> SetDocumentCategories(List<Dossier> dossiers)
    {
        // An empty request returns at once and does not trigger the database load.
        if (dossiers.Count == 0) return dossiers;

        // The lock is taken only while the cache is empty, and the second check stops two threads
        // from both loading. If the load throws, the field stays null and the next call retries.
        if (_documentCategories == null)
        {
            lock (DocumentCategoryLock)
            {
                if (_documentCategories == null)
                {
                    _documentCategories = GetDocumentCategories();
                }
            }
        }

        foreach (var dossiere in dossiers)
        {
            dossiere.DocumentCategories = _documentCategories;
        }

        return dossiers;
    }

    public virtual List<DocumentCategory> GetDocumentCategories()
    {
        var documentCats = new List<DocumentCategory>();
        using var ragDataAccess = DI.Resolve<IRagDataAccess>();
        var dbConnection =
            ragDataAccess.GetNexusDbConnection(DbContextHelper.GetDefaultContext(), RagDbAliasType.AppDb);

        using var transaction = dbConnection.BeginTransaction(IsolationLevel.Snapshot);
        
        try
        {
            var dbCommand =
                dbConnection.CreateCommand(@"SELECT Value FROM Optionen WHERE Produkt = 'Global' AND Kategorie = 800");
            using var dataTable = dbConnection.LoadDataTable(dbCommand, transaction);

            for (var i = 0; i < dataTable.Rows.Count; i++)
            {
                var documentCategory = new DocumentCategory();
                var setting = dataTable.Rows[i].Field<string>("Value");
                // A row with an empty Value still adds a default DocumentCategory, so the result
                // has one entry per options row.
                if (!string.IsNullOrEmpty(setting))
                {
                    documentCategory = DatabaseHelper.SplitValueEntry(setting);
                }

                documentCats.Add(documentCategory);
            }
            transaction.Commit();
            return documentCats;
        }
        catch (Exception ex)
        {
            // Rolls back and logs, then rethrows so callers see the original exception.
            transaction.Rollback();
            DI.Resolve<NLog.ILogger>().Error(ex, "Error getting document categories.");
            throw;
        }
    }
}
