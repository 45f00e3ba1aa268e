/*
 * Extension methods that read, for an Outlook store, its saved monitor setting and the current
 * user's Exchange and SMTP addresses. The address readers locate the store's account by comparing
 * each session account's delivery store ID with the store's ID, and turn any failure into a logged
 * null result.
 */
using NLog;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Components.DependencyInjection;
using System;
using System.Linq;

namespace Valrarix.Aktenfinder.Outlook
{
    public static class StoreExtensions
    {
        /// <summary>
        /// Looks the store up by exact, case-sensitive DisplayName in the saved settings and takes
        /// the first hit; a missing settings list and a missing entry both fall back to
        /// NotMonitored, each with its own log line.
        /// </summary>
        public static MonitorSetting GetMonitorSetting(this Microsoft.Office.Interop.Outlook.Store store)
        {
            var storeSettings = Util.SettingsService.GetMonitoredStoresSettings();
            if (storeSettings == null)
            {
                DI.Resolve<ILogger>().Info("No settings found. Using default for '" + store.DisplayName + "' => " + MonitorSetting.NotMonitored);
                return MonitorSetting.NotMonitored;
            }

            var monitoredStoresSetting = storeSettings.FirstOrDefault(x => x.DisplayName == store.DisplayName);
            if (monitoredStoresSetting == null)
            {
                DI.Resolve<ILogger>().Info("'" + store.DisplayName + "' not found in settings. Using default => " + MonitorSetting.NotMonitored);
                return MonitorSetting.NotMonitored;
            }

            DI.Resolve<ILogger>().Info($"'{store.DisplayName}' => {monitoredStoresSetting.MonitorSetting} (saved setting)");
            return monitoredStoresSetting.MonitorSetting;
        }

        public static string GetCurrentUserExAddress(this Microsoft.Office.Interop.Outlook.Store store)
        {
            // Non-Exchange stores return null before any account lookup, so only Exchange stores
            // can yield this address.
            try
            {
                // Prüfe ExchangeStoreType, um sicherzustellen, dass es sich um einen Exchange-Store handelt
                if (store.ExchangeStoreType == Microsoft.Office.Interop.Outlook.OlExchangeStoreType.olNotExchange)
                {
                    DI.Resolve<ILogger>().Info("Store '" + store.DisplayName + "' is not an Exchange account. Property 'CurrentUserExAddress' not set.");
                    return null;
                }

                var account = GetAccountForStore(store);
                if (account != null)
                {
                    // Reads the address from the Exchange user behind the account's current user;
                    // if any step of that chain throws, the catch below logs it and returns null.
                    return account.CurrentUser.AddressEntry.GetExchangeUser().Address;
                }

                DI.Resolve<ILogger>().Warn("Could not evaluate exchange address for store '" + store.DisplayName + "'.");
                return null;
            }
            catch (Exception ex)
            {
                DI.Resolve<ILogger>().Error(ex, "Error reading current user exchange mail address.");
                return null; // Return null in case of failure or random error
            }
        }

        /// <summary>
        /// Needs only a matching account, so it also runs for non-Exchange stores; a missing
        /// account or any exception gives null.
        /// </summary>
        public static string GetCurrentUserSmtpAddress(this Microsoft.Office.Interop.Outlook.Store store)
        {
            try
            {
                // SMTP kann immer versucht werden -> Keine Verwendung impl. Prüfung auf ExchangeStoreType
                var account = GetAccountForStore(store);
                if (account != null)
                {
                    return account.SmtpAddress;
                }

                DI.Resolve<ILogger>().Warn("Could not evaluate smtp address for store '" + store.DisplayName + "'.");
                return null;
            }
            catch (Exception ex)
            {
                DI.Resolve<ILogger>().Error(ex, "Error reading current user smtp mail address.");
                return null; // Return null in case of failure or random error
            }
        }

        /// <summary>
        /// Walks all accounts of the session and returns the first whose delivery store ID equals
        /// the store's ID, or null if none does.
        /// </summary>
        private static Microsoft.Office.Interop.Outlook.Account GetAccountForStore(Microsoft.Office.Interop.Outlook.Store store)
        {
            try
            {
                // Hole alle verfügbaren Konten aus der aktuellen Outlook-Sitzung
                var outlookNamespace = Globals.ThisAddIn.Application.GetNamespace("MAPI");

                // Durchlaufe alle verfügbaren Konten
                foreach (Microsoft.Office.Interop.Outlook.Account outlookAccount in outlookNamespace.Application.Session.Accounts)
                {
                    // Vergleiche den StoreID des Accounts mit dem angegebenen Store
                    if (outlookAccount.DeliveryStore.StoreID == store.StoreID)
                    {
                        return outlookAccount; // Konto gefunden
                    }
                }

                return null; // Kein übereinstimmendes Konto gefunden
            }
            catch (Exception ex)
            {
                DI.Resolve<ILogger>().Error(ex, "Error getting account for store '" + store.DisplayName + "'.");
                // Both address readers catch this rethrow, so a lookup failure is logged twice,
                // once here and once by the caller, and still ends as null.
                throw; // Fehler nach außen weitergeben
            }
        }
    }
}
