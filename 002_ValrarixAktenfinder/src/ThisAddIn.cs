using Microsoft.Office.Interop.Outlook;
using NLog;
using Valrarix.Aktenfinder.Api;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Mail;
using Valrarix.Aktenfinder.Outlook;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Aktenfinder.Update;
using Valrarix.Aktenfinder.Util;
using Valrarix.Aktenfinder.Views.Login;
using Valrarix.Components.DependencyInjection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Exception = System.Exception;

namespace Valrarix.Aktenfinder
{
    /// <summary>
    /// The add-in class Outlook starts. Outlook creates it with its Application, calls OnStartup
    /// once the add-in is loaded, asks it for its ribbon and calls OnShutdown when it closes.
    /// </summary>
    public class ThisAddIn
    {
        private const int SaltSize = 16;

        private static readonly TimeSpan KeepAliveInterval = TimeSpan.FromMinutes(5);

        private readonly MailMonitoringService _mailMonitoringService = new MailMonitoringService();

        /// <summary>
        /// Outlook raises ItemAdd only as long as the Items object is referenced, so the Sent
        /// Items of the monitored stores are held here.
        /// </summary>
        private readonly List<Items> _monitoredSentItems = new List<Items>();

        private Timer _keepAliveTimer;

        public ThisAddIn(Application application)
        {
            Application = application;
            Globals.ThisAddIn = this;
        }

        public Application Application { get; }

        public void OnStartup()
        {
            DI.Resolve<ILogger>().Info("Starting add-in...");
            OutlookService.Init();

            // The key and IV encrypt the saved password, the salt is sent with every login.
            if (!CryptographyService.KeyAndIvExist())
            {
                EncryptionService.CreateAesKeyAndIv(DirectoryHelper.GetEncryptionDir());
            }
            if (!CryptographyService.SaltExists())
            {
                CryptographyService.SaveSalt(HashingService.CreateSalt(SaltSize));
            }

            RefreshEventHandlersForMailMonitoring();
            _keepAliveTimer = new Timer(_ => KeepAlive(), null, KeepAliveInterval, KeepAliveInterval);

            // Until the user's server connection is set up there is nothing to ask; the login in the
            // settings view sets it up and checks for updates itself.
            if (File.Exists(DirectoryHelper.GetUserSpecificBackendConfigFilePath()))
            {
                Task.Run(CheckForUpdates);
            }
            DI.Resolve<ILogger>().Info("Add-in started.");
        }

        public void OnShutdown()
        {
            _keepAliveTimer?.Dispose();
            UnhookMailMonitoring();
            DI.Resolve<ILogger>().Info("Add-in shut down.");
        }

        public Ribbon CreateRibbonExtensibilityObject()
        {
            return new Ribbon();
        }

        /// <summary>
        /// Hooks the sending of mails and the Sent Items of every store monitored for this or all
        /// devices, as the saved settings say; called again when they change.
        /// </summary>
        public void RefreshEventHandlersForMailMonitoring()
        {
            try
            {
                UnhookMailMonitoring();
                Application.ItemSend += MailMonitoringService.MailOnSend;

                var monitoredStores = OutlookStoreService.GetOutlookStores(MonitorSetting.ThisDevice)
                    .Concat(OutlookStoreService.GetOutlookStores(MonitorSetting.AllDevices));
                foreach (var monitoredStore in monitoredStores)
                {
                    var sentMailFolder = monitoredStore.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
                    if (sentMailFolder == null) continue;

                    var sentItems = sentMailFolder.Items;
                    sentItems.ItemAdd += _mailMonitoringService.SentMailsFolderItemAdded;
                    _monitoredSentItems.Add(sentItems);
                    DI.Resolve<ILogger>().Info($"Mail monitoring ({monitoredStore.MonitorSetting}) hooked for '{sentMailFolder.FolderPath}'.");
                }
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, "Error refreshing the event handlers for mail monitoring.");
            }
        }

        private void UnhookMailMonitoring()
        {
            Application.ItemSend -= MailMonitoringService.MailOnSend;
            foreach (var sentItems in _monitoredSentItems)
            {
                sentItems.ItemAdd -= _mailMonitoringService.SentMailsFolderItemAdded;
            }
            _monitoredSentItems.Clear();
        }

        private static async void KeepAlive()
        {
            try
            {
                if (LoginViewModel.Instance.IsLoggedIn)
                {
                    await new ApiCall(new HttpClient()).KeepAlive(TokenCache.GetJwt());
                }
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, "Error sending keep alive.");
            }
        }

        private static async Task CheckForUpdates()
        {
            try
            {
                var isUpToDate = await new UpdateService().CheckForUpdates();
                DI.Resolve<ILogger>().Info($"Update check done, up to date: {isUpToDate?.ToString() ?? "unknown"}.");
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, "Error checking for updates.");
            }
        }
    }
}
