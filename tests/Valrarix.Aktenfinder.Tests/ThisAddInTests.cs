/*
 * Starts the add-in once against an Outlook session with two stores and checks what its startup
 * and its handling of sent mail do. StartedAddIn first moves the user folder to a temp directory,
 * adds both stores and an account, and saves how each store is monitored. It then calls OnStartup.
 * Dispose calls OnShutdown, clears the login flag, reloads the settings and restores the
 * environment. The test class clears the static transfer queue for each test, sets the login flag
 * and checks whether a mail was marked with ids and queued.
 */
using System;
using System.IO;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Mail;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.Properties;
using Valrarix.Aktenfinder.Util;
using Valrarix.Aktenfinder.Views.Login;
using Xunit;

namespace Valrarix.Aktenfinder.Tests
{
    /// <summary>
    /// The add-in keeps its state in statics and the user's folder, so these tests run on their own,
    /// after the others.
    /// </summary>
    [CollectionDefinition(nameof(ThisAddInTests), DisableParallelization = true)]
    public class ThisAddInCollection
    {
    }

    /// <summary>
    /// Outlook with the mailbox "Kanzlei Adler", monitored for this device, and "Team", monitored
    /// for all devices; the add-in is started on it, its user folder in a temporary directory.
    /// </summary>
    public sealed class StartedAddIn : IDisposable
    {
        private readonly string _configHome = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Restored in Dispose. A null written back removes the variable again.
        /// </summary>
        private readonly string _previousConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public StartedAddIn()
        {
            // Mono takes %AppData% from XDG_CONFIG_HOME.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _configHome);
            Application.Session.AddStore(@"C:\Outlook\Kanzlei Adler.pst");
            Application.Session.AddStore(@"C:\Outlook\Team.pst");
            // The account delivers into the first store, so mails sent with it come from the store
            // monitored for this device only.
            Account = new Account { DisplayName = "Kanzlei Adler", SmtpAddress = "anna.adler@kanzlei-adler.example", DeliveryStore = Application.Session.Stores["Kanzlei Adler"] };
            Application.Session.Accounts.Add(Account);
            // Saved as JSON in the settings before OnStartup, so the settings are in place when
            // startup runs.
            Settings.Default.MonitoredStores = JsonConvert.SerializeObject(new[]
            {
                new OutlookStore { DisplayName = "Kanzlei Adler", MonitorSetting = MonitorSetting.ThisDevice },
                new OutlookStore { DisplayName = "Team", MonitorSetting = MonitorSetting.AllDevices }
            });

            AddIn = new ThisAddIn(Application);
            AddIn.OnStartup();
        }

        public Application Application { get; } = new Application();

        public Account Account { get; }

        public ThisAddIn AddIn { get; }

        public void Dispose()
        {
            AddIn.OnShutdown();
            LoginViewModel.Instance.IsLoggedIn = false;
            // Reload rereads the stored settings, so values set only in memory here and in the
            // tests are dropped.
            Settings.Default.Reload();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previousConfigHome);
            Directory.Delete(_configHome, true);
        }
    }

    [Collection(nameof(ThisAddInTests))]
    public class ThisAddInTests : IClassFixture<StartedAddIn>
    {
        private readonly StartedAddIn _outlook;

        public ThisAddInTests(StartedAddIn outlook)
        {
            _outlook = outlook;
            // The queue is static and the fixture lives for the whole class, while xUnit builds
            // this class once per test. Clearing the queue here keeps each test's queue assertions
            // to its own mails.
            MailTransferDialogQueue.Clear();
        }

        [Fact]
        public void StartCreatesTheEncryptionFilesAndHooksTheSentItemsOfAStoreMonitoredForAllDevices()
        {
            // The login flag is static state, so each test sets it for itself.
            LoginViewModel.Instance.IsLoggedIn = true;

            // Both the key and IV and the salt must already exist from OnStartup alone.
            Assert.True(CryptographyService.KeyAndIvExist());
            Assert.True(CryptographyService.SaltExists());

            // A mail another device sent from the team mailbox arrives in its Sent Items.
            var mail = new MailItem { Subject = "Akte 12/24", SenderName = "Team" };
            // A mail sent from another device is queued by its item identifier with IsHash true,
            // unlike a mail sent from this device.
            mail.Move(_outlook.Application.Session.Stores["Team"].GetDefaultFolder(OlDefaultFolders.olFolderSentMail));

            var queued = Assert.Single(MailTransferDialogQueue.GetAll());
            Assert.Equal((mail.GetMailItemIdentifier(), true), (queued.Id, queued.IsHash));
        }

        [Fact]
        public void AMailSentFromAStoreMonitoredForThisDeviceGetsTheSmartmailIdsAndIsQueued()
        {
            LoginViewModel.Instance.IsLoggedIn = true;

            var mail = SendMail();

            // Sending stamps this client's id and a GUID smartmail id on the mail, and that GUID,
            // not a hash, is queued.
            Assert.Equal(SmartmailClientIdService.Instance.ClientId, mail.GetSmartmailClientId());
            Assert.True(Guid.TryParse(mail.GetSmartmailId(), out _));
            var queued = Assert.Single(MailTransferDialogQueue.GetAll());
            Assert.Equal((mail.GetSmartmailId(), false), (queued.Id, queued.IsHash));
        }

        [Fact]
        public void AMailSentWhileNoUserIsLoggedInIsNeitherMarkedNorQueued()
        {
            LoginViewModel.Instance.IsLoggedIn = false;

            var mail = SendMail();

            // While no user is logged in, no smartmail id is written and the queue stays empty.
            Assert.Null(mail.GetSmartmailId());
            Assert.Empty(MailTransferDialogQueue.GetAll());
        }

        private MailItem SendMail()
        {
            var mail = (MailItem)_outlook.Application.CreateItem(OlItemType.olMailItem);
            mail.Subject = "Ihr Zeichen 12/24: Vollmacht";
            // The mail is sent through the account so that it belongs to the store monitored for
            // this device.
            mail.SendUsingAccount = _outlook.Account;
            mail.Recipients.Add("bernd.berger@example.org");
            mail.Send();
            return mail;
        }
    }
}
