/*
 * Loads HistorieStruktur rows for a batch of dossiers and attaches them to each dossier as
 * register-node trees. SetRegisterNodes splits the dossiers by type and runs
 * GetRegisterNodesForDossiers for each type in parallel. That method queries one database context
 * per type, maps the rows through DataTableService, then groups and links them with
 * SortRegisterNodesByDossierId and SortRegisterNodes. Each parallel action writes only to dossiers
 * of its own type, and dossiers of any other type are left untouched.
 */
using System.Data;
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Api.Extensions;
using Valrarix.Api.Helpers;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.DataTransfer.Enums;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Api.Services;

public class RegisterNodeService
{
    // *** STATIC METHODS *** //
    public static Dictionary<Guid, List<RegisterNode>> SortRegisterNodesByDossierId(List<RegisterNode> registerNodes)
    {
        // GroupBy yields one key per distinct DossierId, and each key maps to that dossier's list
        // of root nodes with their children already linked.
        return registerNodes
            .GroupBy(n => n.DossierId)
            .ToDictionary(g => g.Key, x => SortRegisterNodes(x.ToList()));
    }

    public static List<RegisterNode> SortRegisterNodes(List<RegisterNode> registerNodes)
    {
        // The lookup keeps this order inside each group, so both root lists and child lists come
        // out sorted by Description.
        List<RegisterNode> sortedNodes = registerNodes.OrderBy(x => x.Description).ToList();
        // Indexing a lookup with a missing key gives an empty sequence, so leaf nodes get an empty
        // ChildNodes list rather than null.
        ILookup<Guid, RegisterNode> nodeLookup = sortedNodes.ToLookup(x => x.Parentlink);

        foreach (RegisterNode node in sortedNodes)
        {
            // The same node objects are linked to each other, so assigning children to every node
            // builds whole trees in place and changes the caller's nodes.
            node.ChildNodes = nodeLookup[node.Id].ToList();
        }

        // Only nodes whose parent is Guid.Empty are returned. With A (parent empty), B (parent A)
        // and C (parent X, not in the list), the result is [A] with A.ChildNodes = [B], and C is
        // unreachable.
        return sortedNodes.Where(x => x.Parentlink == Guid.Empty).ToList();
    }
    
    public void SetRegisterNodes(List<Dossier> dossiers)
    {
        try
        {
            // Returns before any database work. The Any checks below also keep a query from being
            // built with an empty IN list.
            if(dossiers.Count == 0)
                return;
            
            List<Dossier> lawyerDossiers = dossiers.Where(x => x.Type == DossierType.Lawyer).ToList();
            List<Dossier> notaryDossiers = dossiers.Where(x => x.Type == DossierType.Notary).ToList();
            List<Dossier> insolvencyDossiers = dossiers.Where(x => x.Type == DossierType.Insolvency).ToList();

            // Parallel.Invoke waits for all three actions. An exception in any of them arrives
            // wrapped in an AggregateException, which is logged and rethrown.
            Parallel.Invoke(
                () =>
                {
                    // Action 1
                    if (lawyerDossiers.Any())
                    {
                        Dictionary<Guid, List<RegisterNode>> nodesByDossier = GetRegisterNodesForDossiers(lawyerDossiers, DossierType.Lawyer);
                    
                        foreach (Dossier lawyerDossier in lawyerDossiers)
                        {
                            // For a dossier without rows, nodes stays null, and
                            // ToObservableCollection turns it into an empty collection.
                            nodesByDossier.TryGetValue(lawyerDossier.Id, out List<RegisterNode>? nodes);
                            lawyerDossier.RegisterNodes = nodes.ToObservableCollection();
                        }
                    }
                },
                () =>
                {
                    // Action 2
                    if (notaryDossiers.Any())
                    {
                        Dictionary<Guid, List<RegisterNode>> nodesByDossier = GetRegisterNodesForDossiers(notaryDossiers, DossierType.Notary);
                    
                        foreach (Dossier notaryDossier in notaryDossiers)
                        {
                            nodesByDossier.TryGetValue(notaryDossier.Id, out List<RegisterNode>? nodes);
                            notaryDossier.RegisterNodes = nodes.ToObservableCollection();
                        }
                    }
                },
                () =>
                {
                    // Action 3
                    if (insolvencyDossiers.Any())
                    {
                        Dictionary<Guid, List<RegisterNode>> nodesByDossier = GetRegisterNodesForDossiers(insolvencyDossiers, DossierType.Insolvency);
                        
                        foreach (Dossier insolvencyDossier in insolvencyDossiers)
                        {
                            nodesByDossier.TryGetValue(insolvencyDossier.Id, out List<RegisterNode>? nodes);
                            insolvencyDossier.RegisterNodes = nodes.ToObservableCollection();
                        }
                    }
                });
        }
        catch (Exception e)
        {
            DI.Resolve<NLog.ILogger>().Error(e, "Error setting register nodes for dossiers.");
            throw;
        }
    }

    private static Dictionary<Guid, List<RegisterNode>> GetRegisterNodesForDossiers(List<Dossier> dossiers, DossierType dossierType)
    {
        using IRagDataAccess connectionHandler = DI.Resolve<IRagDataAccess>();
        using IRagDbConnection connection = connectionHandler.GetNexusDbConnection(DossierTypeHelper.ContextForDossierType(dossierType));

        // Dossier ids are written into the SQL as guid'{id}' literals. The join keeps only
        // structure rows whose MasterArt matches the dossier type and whose MasterLink is one of
        // the given dossiers.
        string sqlCommand = "set $SQL$NO_HASH_JOIN = 1;\r\n" +
                            "                   set $SQL$NO_MERGE_JOIN = 1;\r\n                     " +
                            "                   SELECT s.AutoRel, s.MasterLink, s.ParentLink, s.Bezeichnung\r\n " +
                            "                  FROM HistorieStruktur s\r\n " +
                            "                  JOIN (SELECT AutoRel\r\n " +
                            $"                        FROM {DossierTypeHelper.GetTableNameWithoutPrefixForDossierType(dossierType)}\r\n " +
                            $"                        WHERE AutoRel IN ({string.Join(",", dossiers.Select(x => $"guid'{{{x.Id}}}'"))})) a ON s.MasterArt = {DossierTypeHelper.DossierTypeToMasterArt(dossierType)} \r\n " +
                            "                             AND s.MasterLink = a.AutoRel\r\n    ORDER BY s.MasterLink, s.ParentLink, s.Bezeichnung;";

        using IDbCommand command = connection.CreateCommand(sqlCommand);
        // Read from appsettings on every call; a missing or non-integer value throws before the
        // query runs.
        command.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");
        using IDbTransaction transaction = connection.BeginTransaction();
        using DataTable dataTable = connection.LoadDataTable(command, transaction);
        transaction.Commit();

        List<RegisterNode> registerNodes = DataTableService.DataTableToRegisterNodes(dataTable, dossierType);

        // The using declarations dispose the table, transaction, command and connection when the
        // method returns, after the rows have been turned into RegisterNode objects.
        Dictionary<Guid, List<RegisterNode>> nodesByDossier = SortRegisterNodesByDossierId(registerNodes);
        
        return nodesByDossier;
    }
}
