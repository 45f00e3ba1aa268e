/*
 * Stores per-user settings in the application's Properties.Settings store. After login,
 * SaveSettings copies license and rights claims from a JWT into boolean settings, picks a transfer
 * app if none is chosen, and derives a comma-separated dossier order from the rights. It then
 * records the user and, when RememberLogin is set, an encrypted password. GetDossierOrder later
 * turns that order string into names and positions. Monitored Outlook stores and file-convert
 * options are kept as indented JSON strings; their readers log and rethrow failures, while their
 * savers log and swallow them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using NLog;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.Outlook;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Components.DependencyInjection;

namespace Valrarix.Aktenfinder.Util
{
    /// <summary>
    /// A Service only used to store current-user individual settings
    /// Note that this is neither thread safe, transactional save, nor atomic. It states the "last know objects fields".
    /// </summary>
    static class SettingsService
    {
        /// <summary>
        /// Save a set of user specific Settings after successful login
        /// </summary>
        /// <param name="jwt">Jwt-Token with settings from Login</param>
        /// <param name="userName">The current user name used for authentication</param>
        /// <param name="userPassword">the password the user provided</param>
        public static void SaveSettings(string jwt, string userName, string userPassword)
        {
            // Only jwt is checked up front: a null userName throws later, after the license and
            // rights helpers have already called Save.
            if (jwt == null)
                throw new ArgumentNullException(nameof(jwt));

            // Order matters here: SetTransferAppIfEmpty reads ScanMacsLicense written by
            // SaveUserLicenses, and GetDefaultDossierOrder reads the access rights written by
            // SaveUserRights.
            SaveUserLicenses(jwt);
            SetTransferAppIfEmpty();
            SaveUserRights(jwt);

            // Replaces any stored order on every login with the default from current rights; e.g.
            // lawyer and insolvency access without notary access gives "Anwaltsakten,
            // Insolvenzakten".
            Properties.Settings.Default.DossiersOrder = GetDefaultDossierOrder();

            #region encrypt user password

            var key = CryptographyService.GetKey();
            var iv = CryptographyService.GetIv();

            Properties.Settings.Default.CurrentUser = userName ?? throw new ArgumentNullException(nameof(userName));
            // Sets an NLog global diagnostics property, so log layouts that reference
            // SmartmailUser include this user name.
            GlobalDiagnosticsContext.Set("SmartmailUser", userName);

            // When RememberLogin is off, SavedUser and SavedPassword are left holding whatever
            // values they already had.
            if (Properties.Settings.Default.RememberLogin)
            {
                string pw = userPassword;
                // Null, empty or whitespace passwords are stored as given, without encryption.
                if (!String.IsNullOrWhiteSpace(userPassword))
                {
                    pw = Tools.EncryptionService.Encrypt(userPassword, key, iv);
                }

                Properties.Settings.Default.SavedUser = userName;
                Properties.Settings.Default.SavedPassword = pw;
            }

            #endregion

            // Persists CurrentUser, the dossier order and any saved credentials; licenses and
            // rights were already saved by their helpers.
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Updates licenses and rights from a newer token, leaving the user, saved credentials,
        /// transfer app and dossier order unchanged.
        /// </summary>
        public static void RefreshLicensesAndRights(string jwt)
        {
            SaveUserLicenses(jwt);
            SaveUserRights(jwt);
        }

        public static void SaveTransferDialogViewSize(double height, double width)
        {
            Properties.Settings.Default.TransferDialogViewHeight = height;
            Properties.Settings.Default.TransferDialogViewWidth = width;
            Properties.Settings.Default.Save();
        }


        #region private static methods
        private static void SaveUserLicenses(string jwt)
        {
            // WinMacsLicense is true if either the lawyer or the notary dossier claim is true; the
            // notary claim is also kept on its own below.
            Properties.Settings.Default.WinMacsLicense = TokenReader.GetBoolForJwtClaim(jwt, "LicensedWinMacsLawyerDossiers")
                || TokenReader.GetBoolForJwtClaim(jwt, "LicensedWinMacsNotaryDossiers"); 
            Properties.Settings.Default.InsoMacsLicense = TokenReader.GetBoolForJwtClaim(jwt, "LicensedInsoMacs");
            Properties.Settings.Default.ScanMacsLicense = TokenReader.GetBoolForJwtClaim(jwt, "LicensedScanMacs");
            Properties.Settings.Default.LicensedWinMacsNotaryDossiers = TokenReader.GetBoolForJwtClaim(jwt, "LicensedWinMacsNotaryDossiers");
            Properties.Settings.Default.Save();
        }

        private static void SaveUserRights(string jwt)
        {
            Properties.Settings.Default.CanAccessLawyerDossiers = TokenReader.GetBoolForJwtClaim(jwt, "CanAccessLawyerDossiers");
            Properties.Settings.Default.CanAccessNotaryDossiers = TokenReader.GetBoolForJwtClaim(jwt, "CanAccessNotaryDossiers");
            Properties.Settings.Default.CanModifyRenameTerms = TokenReader.GetBoolForJwtClaim(jwt, "CanModifyRenameTerms");
            // Insolvency access is taken from the license claim, not from a separate rights claim,
            // so holding the license grants the access.
            Properties.Settings.Default.CanAccessInsolvencyDossiers = TokenReader.GetBoolForJwtClaim(jwt, "LicensedInsoMacs");
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Appends the types in the fixed order lawyer, notary, insolvency; returns an empty string
        /// when the user has none of the three rights.
        /// </summary>
        public static string GetDefaultDossierOrder()
        {
            string dossierOrder = string.Empty;

            if (Properties.Settings.Default.CanAccessLawyerDossiers)
            {
                dossierOrder = AppendDossierTypeToString(dossierOrder, "Anwaltsakten");
            }
            if (Properties.Settings.Default.CanAccessNotaryDossiers)
            {
                dossierOrder = AppendDossierTypeToString(dossierOrder, "Notarakten");
            }
            if (Properties.Settings.Default.CanAccessInsolvencyDossiers)
            {
                dossierOrder = AppendDossierTypeToString(dossierOrder, "Insolvenzakten");
            }

            return dossierOrder;
        }

        private static void SetTransferAppIfEmpty()
        {
            // Assigns only while the setting is still NotSet, so a value chosen earlier survives
            // later logins.
            if (Properties.Settings.Default.TransferApp != (int)TransferApp.NotSet)
                return;

            // Depends on ScanMacsLicense having just been refreshed by SaveUserLicenses.
            Properties.Settings.Default.TransferApp = Properties.Settings.Default.ScanMacsLicense ? 1 : 0;
            Properties.Settings.Default.Save();
        }
        private static string AppendDossierTypeToString(string dossierOrder, string dossierType)
        {
            // A whitespace-only string counts as empty, so the first type replaces it instead of
            // getting a leading separator.
            if (String.IsNullOrWhiteSpace(dossierOrder))
            {
                dossierOrder = dossierType;
            }
            else
            {
                dossierOrder += ", " + dossierType;
            }

            return dossierOrder;
        }

        /// <summary>
        /// Maps each dossier type to its position in the stored order. E.g. "Notarakten,
        /// Anwaltsakten" splits into "Notarakten" and " Anwaltsakten", giving Notarakten 0 and
        /// Anwaltsakten 1. The leading space does not matter because matching uses Contains. An
        /// empty string yields one empty segment and an empty dictionary. Add throws if the same
        /// type matches in two segments.
        /// </summary>
        public static Dictionary<string, int> GetDossierOrder()
        {
            Dictionary<string, int> dossierOrder = new Dictionary<string, int>();
            string savedDossierOrder = Properties.Settings.Default.DossiersOrder;
            var dossierNames = savedDossierOrder.Split(',');

            for (int i = 0; i < dossierNames.Length; i++)
            {
                if (dossierNames[i].Contains("Anwalt"))
                {
                    dossierOrder.Add("Anwaltsakten", i);
                }
                if (dossierNames[i].Contains("Notar"))
                {
                    dossierOrder.Add("Notarakten", i);
                }
                if (dossierNames[i].Contains("Insolvenz"))
                {
                    dossierOrder.Add("Insolvenzakten", i);
                }
            }

            return dossierOrder;
        }
        #endregion

        #region monitored stores
        public static List<OutlookStore> GetMonitoredStoresSettings()
        {
            try
            {
                // Unlike GetFileConvert, a null deserialization result is returned as is.
                return JsonConvert.DeserializeObject<List<OutlookStore>>(Properties.Settings.Default.MonitoredStores);
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, "Error reading monitored stores settings.");
                // Rethrows after logging, keeping the stack trace, so the caller must handle the
                // failure.
                throw;
            }
        }

        public static void SaveMonitoredStoresSettings(List<OutlookStore> outlookStores)
        {
            try
            {
                DI.Resolve<ILogger>().Info("Saving monitored stores settings...");
                foreach (OutlookStore outlookStore in outlookStores)
                {
                    // Logs each store's display name and monitor setting before anything is
                    // written.
                    DI.Resolve<ILogger>().Info($"'{outlookStore.DisplayName}' => {outlookStore.MonitorSetting}");
                }

                var outlookStoresJson = JsonConvert.SerializeObject(outlookStores, Formatting.Indented);

                Properties.Settings.Default.MonitoredStores = outlookStoresJson;
                Properties.Settings.Default.Save();
                
                // Runs only after the JSON has been saved. A failure in serialization, saving or
                // this update is logged and swallowed, so callers get no signal.
                OutlookStoreService.Update();
                DI.Resolve<ILogger>().Info("Saved monitored stores settings.");
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, "Error saving monitored stores settings.");
            }
        }
        #endregion

        #region file convert
        public static FileConvert GetFileConvert()
        {
            try
            {
                var rawFileConvertSettings = Properties.Settings.Default.FileConvert;
                var fileConvert = JsonConvert.DeserializeObject<FileConvert>(rawFileConvertSettings);
                
                // A stored JSON "null" falls back to a default FileConvert.
                return fileConvert ?? new FileConvert();
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, "Error reading file convert settings.");
                throw;
            }
        }

        public static void SaveFileConvert(FileConvert fileConvert)
        {
            try
            {
                var fileConvertJson = JsonConvert.SerializeObject(fileConvert, Formatting.Indented);

                Properties.Settings.Default.FileConvert = fileConvertJson;
                Properties.Settings.Default.Save();
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, "Error saving file convert settings.");
            }
        }

        public static FileConvert.FileConvertPreset GetFileConvertPreset()
        {
            var fileConvert = GetFileConvert();

            // Quality 1 selects Mid and 2 selects Low; any other value, including 0 or an
            // out-of-range number, selects High.
            return fileConvert.Quality switch
            {
                1 => fileConvert.Mid,
                2 => fileConvert.Low,
                _ => fileConvert.High,
            };
        }
        #endregion
    }
}
