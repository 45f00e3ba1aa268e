/*
 * Collects the characters that separate parts of a register number and hands each user the set
 * that matches their dossier access. The separator lists live in static fields shared by all
 * callers. They are loaded lazily on the first GetSeparatorsForUser call and kept until Reset
 * clears them. A separator configured in the app settings replaces the database lists entirely.
 * Each dossier type is read from its own master-data table only when the license covers that type.
 */
using Valrarix.Api.Interfaces;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.Components.DataAccess;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.DataTransfer.Enums;
using System.Data;
using NLog;
using Valrarix.Api.Helpers;

namespace Valrarix.Api.Aktenfinder.Helpers;

/// <summary>
///     Service to retrieve register number separators for dossiers.
/// </summary>
public static class RegisterNumberSeparatorService
{
    /// <summary>
    /// Null means not loaded yet, while an empty list means loaded but unlicensed or with no
    /// separators stored; IsInitialized depends on that difference.
    /// </summary>
    private static List<char>? _lawyerDossiersRegNrSeparators;
    private static List<char>? _notaryDossiersRegNrSeparators;
    private static List<char>? _insolvencyDossiersRegNrSeparators;
    /// <summary>
    /// This is set only when the app setting has a value, and Reset does not clear it, so once set
    /// it keeps taking precedence after a reset.
    /// </summary>
    private static char? _defaultSeparatorFromAppSettings;

        /// <summary>
    ///     Initialize the separators from the database.
    /// </summary>
    private static void Init()
    {
        try
        {
            var appSettingsValue = AppSettingsReader.GetCharValue("DefaultSeparator");
            if (appSettingsValue != null) _defaultSeparatorFromAppSettings = appSettingsValue;
            // Unlicensed types get an empty list rather than null, so IsInitialized returns true
            // afterwards and Init does not run again on every call.
            _lawyerDossiersRegNrSeparators = DI.Resolve<ILicenseInfo>().LicensedWinMacsLawyerDossiers ? GetSeparatorsFromDb(DossierType.Lawyer) : [];
            _notaryDossiersRegNrSeparators = DI.Resolve<ILicenseInfo>().LicensedWinMacsNotaryDossiers ? GetSeparatorsFromDb(DossierType.Notary) : [];
            _insolvencyDossiersRegNrSeparators = DI.Resolve<ILicenseInfo>().LicensedInsoMacs ? GetSeparatorsFromDb(DossierType.Insolvency) : [];
        }
        catch (Exception exception)
        {
            DI.Resolve<ILogger>().Error(exception, "Error while initializing RegisterNumberSeparatorService.");
            // Lists assigned before the failure keep their values and the rest stay null, so the
            // next GetSeparatorsForUser call runs Init again for all three.
            throw;
        }
    }

    /// <summary>
    ///     Reset the service to re-initialize the separators from the database on the next call.
    /// </summary>
    /// <remarks>
    ///     This should only be called in tests or when the license of the user changes.
    /// </remarks>
    internal static void Reset()
    {
        _lawyerDossiersRegNrSeparators = null;
        _notaryDossiersRegNrSeparators = null;
        _insolvencyDossiersRegNrSeparators = null;
    }

    private static bool IsInitialized()
    {
        // All three lists must be non-null; a single null list forces a full reload of every list.
        return _lawyerDossiersRegNrSeparators != null && _notaryDossiersRegNrSeparators != null && _insolvencyDossiersRegNrSeparators != null;
    }

    /// <summary>
    ///     Get separators for user based on his authorization.
    /// </summary>
    /// <returns>List with separator chars</returns>
    public static List<char> GetSeparatorsForUser(User user)
    {
        try
        {
            var separators = new List<char>();
            if (!IsInitialized()) Init();
            // When a default separator is configured, the user's access flags are ignored and
            // exactly one separator is returned.
            if (_defaultSeparatorFromAppSettings != null)
            {
                separators.Add((char)_defaultSeparatorFromAppSettings);
                return separators;
            }
            // Example: a user with lawyer and notary access, where both tables store '/', collects
            // ['/', '/'] here, and Distinct below reduces that to ['/'] in order of first
            // appearance.
            if (user.CanAccessLawyerDossiers) separators.AddRange(_lawyerDossiersRegNrSeparators!);
            if (user.CanAccessNotaryDossiers) separators.AddRange(_notaryDossiersRegNrSeparators!);
            // Insolvency separators follow the user's LicensedInsoMacs flag rather than an access
            // flag.
            if (user.LicensedInsoMacs) separators.AddRange(_insolvencyDossiersRegNrSeparators!);

            return separators.Distinct().ToList();
        }
        catch (Exception exception)
        {
            DI.Resolve<ILogger>().Error(exception, "Error getting register number separators for user.");
            throw;
        }
    }

    /// <summary>
    ///     Retrieves separators based on the chosen dossier type.
    /// </summary>
    /// <param name="dossierType">Type of dossier</param>
    /// <returns>List with separator chars.</returns>
    private static List<char> GetSeparatorsFromDb(DossierType dossierType)
    {
        try
        {
            var separators = new List<char>();
            using IRagDataAccess ragDataAccess = DI.Resolve<IRagDataAccess>();
            using var connection = ragDataAccess.GetNexusDbConnection(DossierTypeHelper.ContextForDossierType(dossierType), RagDbAliasType.AppDb);
            using IDbTransaction transaction = connection.BeginTransaction();
            // The table name comes from the dossier type mapping, and only the first separator
            // column is read, one value per row.
            var sql = $@"SELECT AktenNr_Trennzeichen1
                                       FROM {DossierTypeHelper.GetStammdatenTableNameForDossierType(dossierType)};";
            using IDbCommand command = connection.CreateCommand(sql);
            using var dataTable = connection.LoadDataTable(command, transaction);
            // The query only reads, and the commit ends the transaction before the rows are
            // processed.
            transaction.Commit();

            foreach (DataRow dataRow in dataTable.Rows)
            {
                // NULL and empty cells are skipped, and of a longer string only the first
                // character is kept, so "-/" contributes '-'.
                var separator = dataRow.Field<string>("AktenNr_Trennzeichen1") ?? string.Empty;
                if (!string.IsNullOrEmpty(separator)) separators.Add(separator[0]);
            }

            return separators.Distinct().ToList();
        }
        catch (Exception exception)
        {
            DI.Resolve<ILogger>().Error(exception, "Error getting register number separators from database.");
            throw;
        }
    }
}
