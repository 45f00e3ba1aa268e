/*
 * Holds two things in static fields: the upper-cased notary numbers read from the
 * NotariateStammdaten table, and a flag saying whether those prefixes must be added to the dossier
 * model. The flag is derived from the Nexus racsys.ini file. Init computes the flag only if it is
 * not yet known and reloads the prefix list on every call. Clear drops only the list and leaves
 * the flag in place.
 */
using System.Data;
using Microsoft.IdentityModel.Tokens;
using Valrarix.Api.Helpers;
using Valrarix.Api.Util;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using Valrarix.Components.IniFileAccess.Interfaces;
using Valrarix.Components.IniFileAccess;
using Valrarix.DataTransfer;
using NLog;

namespace Valrarix.Api.Caches;

public static class NotaryPrefixCache
{
    /// <summary>
    /// Null means not yet determined. Once computed, the value is kept, because neither Init nor
    /// Clear resets it.
    /// </summary>
    private static bool? _mustAddNotaryPrefixesToDossierModel = null;
    /// <summary>
    /// Null until Init runs and again after Clear, and GetNotaryPrefixes passes that null on to
    /// callers.
    /// </summary>
    private static List<string>? _notaryPrefixes;

    public static void Init()
    {
        _mustAddNotaryPrefixesToDossierModel ??= MustSaveNotaryPrefixesToDossierModel();
        _notaryPrefixes = GetNotaryPrefixesFromDb();
    }

    public static List<string>? GetNotaryPrefixes()
    {
        return _notaryPrefixes;
    }

    public static bool MustAddNotaryPrefixesToModel()
    {
        _mustAddNotaryPrefixesToDossierModel ??= MustSaveNotaryPrefixesToDossierModel();
        // After the ??= assignment the value is non-null, so Convert.ToBoolean returns the
        // computed flag. If the computation throws, the field stays null and the next call tries
        // again.
        return Convert.ToBoolean(_mustAddNotaryPrefixesToDossierModel);
    }

    public static int GetCount()
    {
        // Covers both a list that was never loaded and one that loaded no rows.
        if (_notaryPrefixes.IsNullOrEmpty())
        {
            return 0;
        }

        return _notaryPrefixes!.Count;
    }

    public static void Clear()
    {
        _notaryPrefixes = null;
    }

    private static List<string> GetNotaryPrefixesFromDb()
    {
        var ids = new List<string>();

        //Read list with table NotariateStammdaten from Nexus DB.
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        using var connection = dataAccess.GetNexusDbConnection(RagProduct.Nexus, RagDbAliasType.AppDb);
        var commandString =
            @"SELECT NotariatNr
                                            FROM NotariateStammdaten;";
        using var cmd = connection.CreateCommand(commandString);
        IDbTransaction? transaction = null;

        try
        {
            using var table = connection.LoadDataTable(cmd, transaction);
            transaction?.Commit();

            foreach (DataRow row in table.Rows)
            {
                var notaryPrefixFromDb = row.Field<string>("NotariatNr");
                // Prefixes are stored upper-cased, so comparisons against this list match only
                // upper-case input.
                ids.Add(notaryPrefixFromDb.ToUpper());
            }
        }
        catch (Exception exception)
        {
            // The error is logged but not rethrown, so Init still completes with whatever prefixes
            // were added before the failure, possibly none.
            DI.Resolve<ILogger>().Error(exception, "Error getting notary prefixes.");
        }

        return ids;
    }

    private static bool MustSaveNotaryPrefixesToDossierModel()
    {
        try
        {
            // Under unit tests the ini file is not read and the flag is true.
            if (UnitTestDetector.IsUnitTest())
            {
                return true;
            }

            var ragIniFiles = new RagRacSysIniFiles(false);
            var ragIniFile = ragIniFiles.GetRacSysIniFile(RagProduct.Nexus);

            var sharedRecordTokensActive = ragIniFile?.Read("SharedRecordTokensActive", "Application");

            // A missing file or key, an empty value and 0 all give true, and only 1 gives false.
            // Any other text throws, which the catch below logs and rethrows.
            return sharedRecordTokensActive switch
            {
                null => true,
                "" or "0" => true,
                "1" => false,
                _ => throw new InvalidOperationException($"Invalid value '{sharedRecordTokensActive}' for 'SharedRecordTokensActive' key in racsys.ini file.")
            };
        }
        catch (Exception exception)
        {
            DI.Resolve<ILogger>().Error(exception, "Error reading 'SharedRecordTokensActive' value from ini file.");
            throw;
        }
    }
}
