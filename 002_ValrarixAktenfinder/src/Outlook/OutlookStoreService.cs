/*
 * Keeps one process-wide cached list of store models, loaded lazily from
 * OutlookService.GetOutlookStoreModelsForStores, and uses it to decide whether a mail item's
 * sender belongs to a store with a given monitor setting. Every read, reload and reset of the
 * cache runs under the same lock, so no caller sees the field while another thread is assigning
 * it. IsStoreOfMailItemSenderMonitored filters the cache by setting, then tries each matching
 * store with the rule set for that setting and stops at the first hit.
 */
using NLog;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Models;
using Valrarix.Components.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrarix.Aktenfinder.Outlook
{
    public static class OutlookStoreService
    {
        private static readonly object Lock = new object();

        /// <summary>
        /// Null until the first read, Update or ResetMonitoredStores; each reload assigns a freshly
        /// loaded list.
        /// </summary>
        private static List<OutlookStore> _outlookStores;

        /// <summary>
        /// Hands out the cached list itself, not a copy, so a caller that adds to or removes from
        /// it changes what every later call sees.
        /// </summary>
        public static List<OutlookStore> GetOutlookStores()
        {
            lock (Lock)
            {
                return _outlookStores ?? (_outlookStores = OutlookService.GetOutlookStoreModelsForStores());
            }
        }

        /// <summary>
        /// Builds a new list holding only the stores whose MonitorSetting equals the argument, so
        /// the caller can iterate it outside the lock; an empty result means no cached store
        /// carries that setting.
        /// </summary>
        public static List<OutlookStore> GetOutlookStores(MonitorSetting monitorSetting)
        {
            lock (Lock)
            {
                if (_outlookStores == null) _outlookStores = OutlookService.GetOutlookStoreModelsForStores();
                return _outlookStores.Where(x => x.MonitorSetting == monitorSetting).ToList();
            }
        }

        /// <summary>
        /// Forces a reload; until this or ResetMonitoredStores runs, every read keeps returning the
        /// list loaded on first use.
        /// </summary>
        public static void Update()
        {
            lock (Lock)
            {
                _outlookStores = OutlookService.GetOutlookStoreModelsForStores();
            }
        }

        /// <summary>
        /// Only ThisDevice and AllDevices have a rule set; any other setting falls through and
        /// returns false. Errors are logged here and rethrown, so callers still have to handle
        /// them.
        /// </summary>
        public static bool IsStoreOfMailItemSenderMonitored(Microsoft.Office.Interop.Outlook.MailItem mailItem, MonitorSetting monitorSetting)
        {
            try
            {
                var monitoredStores = GetOutlookStores(monitorSetting);
                if (!monitoredStores.Any())
                {
                    return false;
                }

                if (monitorSetting == MonitorSetting.ThisDevice)
                {
                    foreach (var monitoredStore in monitoredStores)
                    {
                        if (IsStoreMonitoredForThisDevice(mailItem, monitoredStore)) return true;
                    }
                }
                else if (monitorSetting == MonitorSetting.AllDevices)
                {
                    foreach (var monitoredStore in monitoredStores)
                    {
                        if (IsStoreMonitoredForAllDevices(mailItem, monitoredStore)) return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                DI.Resolve<ILogger>().Error(ex, "Error evaluating if store of mailItem sender is monitored.");
                throw;
            }
        }

        /// <summary>
        /// Reloads the list and then sets every loaded model to NotMonitored in the cache, so a
        /// later GetOutlookStores(monitorSetting) for ThisDevice or AllDevices returns nothing
        /// until the next reload.
        /// </summary>
        public static void ResetMonitoredStores()
        {
            lock (Lock)
            {
                _outlookStores = OutlookService.GetOutlookStoreModelsForStores();

                foreach (var outlookStore in _outlookStores)
                {
                    outlookStore.MonitorSetting = MonitorSetting.NotMonitored;
                }
            }
        }

        /// <summary>
        /// Tries four rules in order and returns on the first match: sending account name,
        /// on-behalf name, then the sender address against the Exchange address and the SMTP
        /// address. All comparisons use ==, so they are exact and case-sensitive, unlike the
        /// AllDevices check.
        /// </summary>
        private static bool IsStoreMonitoredForThisDevice(Microsoft.Office.Interop.Outlook.MailItem mailItem, OutlookStore store)
        {
            DI.Resolve<ILogger>().Info("Mail monitoring evaluation 'ThisDevice' started for mail '" + mailItem.Subject + "'...");
            LogStoreAndMailItemProperties(mailItem, store);
            
            if (mailItem.SendUsingAccount?.DisplayName == store.DisplayName)
            {
                // ! Die outgoing mail is sent on behalf of the account !
                return true;
            }

            if (mailItem.SentOnBehalfOfName == store.DisplayName)
            {
                // ! The outgoing mail is sent on behalf of the account !
                return true;
            }

            // The null check on the sender stops two null addresses from counting as a match.
            if (mailItem.SenderEmailAddress != null && mailItem.SenderEmailAddress == store.CurrentUserExAddress)
            {
                // We register mails from the requesting user because we need the additional licensing for ValrarixApp.
                return true;
            }
            
            if (mailItem.SenderEmailAddress == store.CurrentUserSmtpAddress)
            {
                // We register mails from the requesting user because we need the additional licensing for ValrarixApp.
                return true;
            }

            DI.Resolve<ILogger>().Info("No matches found for mail '" + mailItem.Subject + "' and store '" + store.DisplayName + "'.");
            return false;
        }

        private static bool IsStoreMonitoredForAllDevices(Microsoft.Office.Interop.Outlook.MailItem mailItem, OutlookStore store)
        {
            DI.Resolve<ILogger>().Info("Mail monitoring evaluation 'AllDevices' started for mail '" + mailItem.Subject + "'...");
            LogStoreAndMailItemProperties(mailItem, store);

            if (mailItem.SenderName == store.DisplayName)
            {
                // ! Usually this is an exchange store !
                return true;
            }

            // The null guard matters because string.Equals returns true for two nulls, so without
            // it a mail with no sender address would match a store with no address.
            if (mailItem.SenderEmailAddress != null && (string.Equals(mailItem.SenderEmailAddress, store.CurrentUserExAddress, StringComparison.OrdinalIgnoreCase) || string.Equals(mailItem.SenderEmailAddress, store.CurrentUserSmtpAddress, StringComparison.OrdinalIgnoreCase)))
            {
                // ! Usually this is an smtp store !
                return true;
            }

            if (mailItem.SendUsingAccount?.DisplayName == store.DisplayName)
            {
                // ! We register mails from the requesting user because we need the additional licensing for ValrarixApp !
                return true;
            }

            DI.Resolve<ILogger>().Info("No matches found for mail '" + mailItem.Subject + "' and store '" + store.DisplayName + "'.");
            return false;
        }

        /// <summary>
        /// Writes the store's three identity values and three of the mail's sender values at Info
        /// level once per store tried, so the reason for a non-match can be traced in the log.
        /// </summary>
        private static void LogStoreAndMailItemProperties(Microsoft.Office.Interop.Outlook.MailItem mailItem, OutlookStore store)
        {
            DI.Resolve<ILogger>().Info("Store: DisplayName = '" + store.DisplayName + "'");
            DI.Resolve<ILogger>().Info("Store: CurrentUserExAddress = '" + store.CurrentUserExAddress + "'");
            DI.Resolve<ILogger>().Info("Store: CurrentUserSmtpAddress = '" + store.CurrentUserSmtpAddress + "'");
            DI.Resolve<ILogger>().Info("MailItem: SendUsingAccount.DisplayName = '" + mailItem.SendUsingAccount?.DisplayName + "'");
            DI.Resolve<ILogger>().Info("MailItem: SentOnBehalfOfName = '" + mailItem.SentOnBehalfOfName + "'");
            DI.Resolve<ILogger>().Info("MailItem: SenderEmailAddress = '" + mailItem.SenderEmailAddress + "'");
        }
    }
}
