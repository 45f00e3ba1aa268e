namespace Valrarix.Api.Aktenfinder.Helpers;

using System;
using System.Data;
using Components.DataAccess;
using Components.DataAccess.Interfaces;
using Components.DependencyInjection;
using Components.GlobalTypes;
using NLog;

/// <summary>
/// Helper class for the SeitenDatenLinks table
/// </summary>
public class ScanMacsPageLinkHelper
{
    /// <summary>
    /// Static, so a successful existence check runs once per process and is shared by all instances
    /// until Reset clears it.
    /// </summary>
    private static bool? _seitenDatenLinksTableExists;

    /// <summary>
    /// Verifies whether we even need to make entries in the SeitenDatenLinks table or whether it has already been created
    /// </summary>
    /// <returns>bool</returns>
    public virtual bool MustCreateSeitenDatenLinksEntries()
    {
        // A failed check caches nothing and answers false, so the next call checks again.
        _seitenDatenLinksTableExists ??= SeitenDatenLinksExists();

        return _seitenDatenLinksTableExists ?? false;
    }

    /// <summary>
    /// Gets the PID of the table
    /// </summary>
    /// <returns>The PID of the table</returns>
    /// <exception cref="InvalidOperationException">When the table page id in the SeitenInfo table is null</exception>
    public virtual Guid GetTablePageId()
    {
        var tablePageId = GetSeitenDatenLinksTableInfoPid();

        // A null means the lookup failed and was already logged; it is thrown here so that no page
        // link is written with an empty PID.
        if (tablePageId == null)
        {
            throw new InvalidOperationException("Table page id was null");
        }

        return tablePageId.GetValueOrDefault();
    }

    /// <summary>
    /// Checks whether the SeitenDatenLinks table exists
    /// </summary>
    /// <returns>bool, or null if an error occurred</returns>
    private static bool? SeitenDatenLinksExists()
    {
        try
        {
            using IRagDataAccess ragDac = DI.Resolve<IRagDataAccess>();
            using IRagDbConnection connection = ragDac.GetNexusDbConnection(RagProduct.ImportExport, RagDbAliasType.AppDb);

            // Verify whether table_name exists
            long tableExists = connection.ExecuteScalar("SELECT COUNT(TABLE_NAME) FROM #TABLES WHERE TABLE_NAME = 'SeitenDatenLinks';");

            // Only an exact count of 1 counts as existing.
            return tableExists == 1;
        }
        catch (Exception ex)
        {
            DI.Resolve<ILogger>().Error(ex, "Error while checking if table SeitenDatenLinks exists.");
            return null;
        }
    }
    
    
    /// <summary>
    /// Gets the Pid of the current SeitenDatenLinks table.
    /// </summary>
    /// <returns>The <see cref="Guid"/> of the SeitenDatenLinks PID or null if an error occurred.</returns>
    private static Guid? GetSeitenDatenLinksTableInfoPid()
    {
        try
        {
            // get pid of SeitenDatenLinks table
            using IRagDataAccess ragDac = DI.Resolve<IRagDataAccess>();
            using IRagDbConnection connection = ragDac.GetNexusDbConnection(RagProduct.ImportExport, RagDbAliasType.AppDb);
            using IDbTransaction transaction = connection.BeginTransaction();
            using IDbCommand command = connection.CreateCommand("SELECT PID FROM SeitenDatenTabs WHERE Current;");
            // The query runs without the transaction that was started.
            using var dataTable = connection.LoadDataTable(command);

            transaction.Commit();

            // If no row is current, indexing row 0 throws, is caught and logged, and the method
            // returns null.
            Guid tablePageId = dataTable.Rows[0].Field<Guid>("PID");

            return tablePageId;
        }
        catch (Exception ex)
        {
            DI.Resolve<ILogger>().Error(ex, "Error getting PID for SeitenDatenLinks table.");
            return null;
        }
    }

    internal void Reset()
    {
         _seitenDatenLinksTableExists = null;
    }
}
