/*
 * Runs the add-in's non-UI jobs against the back end that the RunningBackend fixture starts and
 * seeds. The jobs are login with a remembered password and logout, dossier proposal and search for
 * a mail, import of a mail with a PDF into a dossier and into a mailbox with its import history,
 * and monitoring of sent mails against that history. The rest are rename terms, log download, and
 * the update check and download. Most tests log in through the fixture first and pass TokenCache's
 * JWT to ApiCall.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using MailAnalyzer.Smartmail.ReferenceNumberDetector;
using Ionic.Zip;
using Microsoft.Office.Interop.Outlook;
using NLog;
using NLog.Targets;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Valrarix.Aktenfinder.Api;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Mail;
using Valrarix.Aktenfinder.MailImport;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.Outlook;
using Valrarix.Aktenfinder.Properties;
using Valrarix.Aktenfinder.Update;
using Valrarix.Aktenfinder.Util;
using Valrarix.Aktenfinder.Views.Login;
using Valrarix.Aktenfinder.Views.Settings;
using Valrarix.Components.DependencyInjection;
using Valrarix.DataTransfer.Enums;
using Valrarix.DataTransfer.Models;
using Xunit;

namespace Valrarix.Aktenfinder.Tests
{
    /// <summary>
    /// The add-in's jobs below their windows against the running back end. They share the add-in's statics and
    /// user folder, so they run on their own, after the others.
    /// </summary>
    [CollectionDefinition(nameof(BackendJobsTests), DisableParallelization = true)]
    public class BackendJobsCollection
    {
    }

    [Collection(nameof(BackendJobsTests))]
    public class BackendJobsTests : IClassFixture<RunningBackend>
    {
        /// <summary>
        /// One RunningBackend serves every test of the class, as xUnit shares a class fixture
        /// across them.
        /// </summary>
        private readonly RunningBackend _backend;

        public BackendJobsTests(RunningBackend backend)
        {
            _backend = backend;
        }

        [Fact]
        public async Task LogsInWithTheSaltFileKeepsTheTokenAndTheSavedPasswordAndLogsOut()
        {
            // Set before logging in, so that the login keeps the password used by
            // LoginWithSavedCredentials below; nothing here resets it for the later tests.
            Settings.Default.RememberLogin = true;

            await _backend.LogIn();

            Assert.Equal(RunningBackend.User, Settings.Default.CurrentUser);
            Assert.True(Settings.Default.CanAccessLawyerDossiers && Settings.Default.CanModifyRenameTerms);
            // The login stores the user's rights and dossier order in Settings.Default.
            Assert.Equal("Anwaltsakten, Insolvenzakten", Settings.Default.DossiersOrder);
            // The saved password logs in again, as at the next start.
            Assert.Equal(HttpStatusCode.OK, (await LoginHelper.LoginWithSavedCredentials()).Status);

            LoginHelper.LogoutCurrentUser();

            Assert.Null(TokenCache.GetJwt());
            Assert.Null(Settings.Default.CurrentUser);
            Assert.False(LoginViewModel.Instance.IsLoggedIn);
        }

        [Fact]
        public async Task ProposesAndFindsTheDossierOfAMailGroupedByDossierType()
        {
            await _backend.LogIn();
            var mail = MailMapper.MailItemToModel(NewMail("Ihr Zeichen " + RunningBackend.LawyerReferenceNumber, "Sehr geehrte Frau Adler, anbei die Unterlagen."));
            var dto = mail.ToDto();
            // Reference numbers are found as the add-in does it: in the mail's analysed content,
            // with no prefixes and the separators the server supplies through
            // ReferenceNumberSeparatorCache.
            dto.ReferenceNumbers = new ReferenceNumberDetector().GetReferenceNumbers(MailService.GetMailContentToAnalyze(mail), null, await ReferenceNumberSeparatorCache.GetSeparators());
            var api = new ApiCall(new HttpClient());

            var proposed = await api.Propose(TokenCache.GetJwt(), dto);
            // The two search words are the surnames of the mail's sender and recipient; the lawyer
            // dossier must be among the hits.
            var found = await api.Search(TokenCache.GetJwt(), "Adler Berger");

            Assert.Equal(new[] { RunningBackend.LawyerReferenceNumber }, dto.ReferenceNumbers);
            // The proposals come back as exactly one group, the lawyer dossiers, holding just the
            // dossier with the subject's reference number.
            var group = Assert.Single(DossierProposalHelper.GetDossierProposalsForDossiers(proposed.Result));
            Assert.Equal((Constants.LawyerDossiers, RunningBackend.LawyerReferenceNumber), (group.Name, Assert.Single(group.Dossiers).ReferenceNumber));
            Assert.Equal(HttpStatusCode.OK, found.Status);
            Assert.Contains(found.Result, dossier => dossier.ReferenceNumber == RunningBackend.LawyerReferenceNumber);
        }

        [Fact]
        public async Task ImportsAMailWithItsPdfIntoADossierAndIntoScanMacsAndShowsItInTheImportHistory()
        {
            await _backend.LogIn();
            var api = new ApiCall(new HttpClient());
            var mail = MailMapper.MailItemToModel(NewMail("Vollmacht " + RunningBackend.LawyerReferenceNumber, "Anbei die Vollmacht.", Pdf()));
            new AttachmentService().CheckForPasswordProtection(new List<Email> { mail });
            mail.ImportInformation.TransferApp = TransferApp.Fachanwendung;
            mail.ImportInformation.DocumentCategory = new DocumentCategory { Id = Guid.NewGuid(), Description = "Schriftverkehr" };
            mail.ImportInformation.Dossiers.Add(new Dossier { Id = Guid.Parse(RunningBackend.LawyerDossierId), Type = DossierType.Lawyer, ReferenceNumber = RunningBackend.LawyerReferenceNumber });

            // First the mail goes to the dossier through the Fachanwendung transfer, then the same
            // mail goes out again with the other transfer app to a mailbox.
            var intoDossier = await api.Assign(TokenCache.GetJwt(), new ImportHelper().CreateAssignDto(mail, false));

            mail.ImportInformation.TransferApp = TransferApp.ScanMacs;
            mail.ImportInformation.Mailboxes = MetaInformationHelper.GetMailboxesForMailboxResponse(await api.Mailboxes(TokenCache.GetJwt()));
            // Index 1 is the general mailbox in the list the back end returns, as the assert on
            // scanMacsDto.Mailboxes shows.
            mail.ImportInformation.Mailboxes[1].ImportToScanMacs = true;
            var scanMacsDto = new ImportHelper().CreateAssignDto(mail, false);
            var intoScanMacs = await api.Assign(TokenCache.GetJwt(), scanMacsDto);

            Assert.Equal((HttpStatusCode.OK, HttpStatusCode.OK), (intoDossier.Status, intoScanMacs.Status));
            Assert.Equal(new[] { "Allgemeiner Posteingang" }, scanMacsDto.Mailboxes);
            // For this transfer the DTO carries TIF files for the mail and for its one attachment.
            Assert.NotEmpty(scanMacsDto.Email.EmailTifFiles);
            Assert.NotEmpty(scanMacsDto.Email.Attachments.Single().TifFiles);
            // The mail and its PDF, each a document of the dossier in the general mailbox.
            Assert.Equal("2", RunningBackend.Sql("SELECT count(*) FROM scanmacs.Posteingang p JOIN scanmacs.DokumenteAkten a ON a.DokumentLink = p.DokumentLink WHERE a.AkteMasterLink = :'id' AND p.Benutzer = ''", ("id", RunningBackend.LawyerDossierId)));
            // The transfer dialog marks each imported mail.
            mail.MailItem.AddImportedCategory();
            Assert.Equal("Importiert mit WM Smartmail", mail.MailItem.Categories);
            // The history is fetched after the imports and must name the lawyer dossier's
            // reference number.
            await MailImportHistoryService.SetImportHistoryForMails(new List<Email> { mail });
            Assert.True(mail.ImportHistory.HasBeenImportedBefore);
            Assert.Contains(RunningBackend.LawyerReferenceNumber, string.Join(" ", mail.ImportHistory.ImportedToDossiers));
        }

        [Fact]
        public async Task ASentMailQueuedByTheMonitoringIsCheckedAgainstTheImportHistoryAndTheLastCheckedDateIsUpdated()
        {
            await _backend.LogIn();
            // An Outlook application with one PST store and an account delivering into it; the
            // test later looks for the sent mails in that store's Sent folder.
            var outlook = new Application();
            outlook.Session.AddStore(@"C:\Outlook\Kanzlei Adler.pst");
            var account = new Account { DisplayName = "Kanzlei Adler", SmtpAddress = "anna.adler@kanzlei-adler.example", DeliveryStore = outlook.Session.Stores["Kanzlei Adler"] };
            outlook.Session.Accounts.Add(account);
            var addIn = new ThisAddIn(outlook);
            addIn.OnStartup();
            // The monitored store as the settings view saves it (the add-in keeps the stores it found first for
            // the process, as Outlook starts it once).
            SettingsService.SaveMonitoredStoresSettings(new List<OutlookStore> { new OutlookStore { DisplayName = "Kanzlei Adler", MonitorSetting = MonitorSetting.ThisDevice } });
            // Handlers are refreshed after saving the settings, so the monitoring watches this
            // store; the queue is then emptied so it holds only the mails sent below.
            addIn.RefreshEventHandlersForMailMonitoring();
            MailTransferDialogQueue.Clear();
            try
            {
                // Both sends must enter the queue; only the first is then imported.
                var imported = Send(outlook, account, "Kaufvertrag " + RunningBackend.LawyerReferenceNumber);
                var notImported = Send(outlook, account, "Rechnung " + RunningBackend.LawyerReferenceNumber);
                var importedMail = MailMapper.MailItemToModel(imported);
                importedMail.ImportInformation.TransferApp = TransferApp.Fachanwendung;
                importedMail.ImportInformation.Dossiers.Add(new Dossier { Id = Guid.Parse(RunningBackend.LawyerDossierId), Type = DossierType.Lawyer, ReferenceNumber = RunningBackend.LawyerReferenceNumber });
                Assert.Equal(HttpStatusCode.OK, (await new ApiCall(new HttpClient()).Assign(TokenCache.GetJwt(), new ImportHelper().CreateAssignDto(importedMail, false))).Status);

                // What the mail transfer dialog does with the queue once it opens.
                var sentItems = new List<MAPIFolder> { outlook.Session.Stores["Kanzlei Adler"].GetDefaultFolder(OlDefaultFolders.olFolderSentMail) };
                // Queued ids are looked up in the Sent folder and then filtered by the import
                // history; the imported mail must drop out, leaving the very MailItem object sent
                // second.
                var queued = MailService.GetMailItemsInFoldersByIds(sentItems, MailTransferDialogQueue.GetAll().ToList());
                var offered = await MailImportHistoryService.GetNotImportedMailItems(queued.Result);
                // Taken one second before the update, giving the range check a second of slack.
                var before = DateTime.Now.AddSeconds(-1);
                await MailImportHistoryService.UpdateLastCheckedMailDate();

                Assert.Equal(2, queued.Result.Count);
                Assert.Same(notImported, Assert.Single(offered));
                Assert.InRange((await MailImportHistoryService.GetLastCheckedMailDate()).Value, before, DateTime.Now);
            }
            finally
            {
                // The add-in is shut down and the queue emptied even when an assert fails.
                addIn.OnShutdown();
                MailTransferDialogQueue.Clear();
                // The add-in's next start in this process finds its stores afresh.
                typeof(OutlookStoreService).GetField("_outlookStores", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }

        [Fact]
        public async Task AddsRenamesAndRemovesRenameTermsAndDownloadsTheLogs()
        {
            await _backend.LogIn();
            var api = new ApiCall(new HttpClient());
            var jwt = TokenCache.GetJwt();

            // The asserts expect exact dictionaries, so this test relies on the back end having no
            // rename terms at its start.
            await api.AddRenameTerm(jwt, new KeyValuePair<string, string>("Vollmacht", "VM"));
            // Each call returns the full list of terms after its change, so added holds both
            // terms.
            var added = await api.AddRenameTerm(jwt, new KeyValuePair<string, string>("Rechnung", "RG"));
            var renamed = await api.RenameRenameTerm(jwt, new RenameTermUpdateRequest { OldKeyValuePair = new KeyValuePair<string, string>("Vollmacht", "VM"), NewKeyValuePair = new KeyValuePair<string, string>("Vollmachten", "VMs") });
            var removed = await api.RemoveRenameTerm(jwt, "Rechnung");
            var terms = await api.GetAllRenameTerms(jwt);
            // The add-in's log file, as a logging configuration names one (the container sets up logging first).
            var logger = DI.Resolve<ILogger>();
            var logging = LogManager.Configuration;
            // The log file goes under the add-in's app data folder; the zip entry WM
            // Smartmail/addin.log asserted below shows the download takes it from there.
            logging.AddRuleForAllLevels(new FileTarget("addin") { FileName = Path.Combine(DirectoryHelper.GetAddinAppDataDir(), "Logs", "addin.log") });
            // Assigning the configuration again makes NLog apply the added rule.
            LogManager.Configuration = logging;
            // The log line makes sure the file exists before the download.
            logger.Info("Logs requested.");
            var logs = await new LogDownloadService().GetLogFiles();
            // Removed and reapplied, so later tests no longer write to this file.
            logging.RemoveTarget("addin");
            LogManager.Configuration = logging;

            Assert.Equal(new Dictionary<string, string> { { "Vollmachten", "VMs" } }, terms.Result);
            // The terms the rename terms dialog lists after each change.
            Assert.Equal(new[] { new Dictionary<string, string> { { "Vollmacht", "VM" }, { "Rechnung", "RG" } }, new Dictionary<string, string> { { "Vollmachten", "VMs" }, { "Rechnung", "RG" } }, terms.Result },
                new[] { added.Result, renamed.Result, removed.Result });
            Assert.True(logs.IsSuccess);
            // The result pairs file contents with a type; the ZIP entry is the archive of the
            // logs.
            using (var zip = ZipFile.Read(new MemoryStream(logs.Result.Single(file => file.Item2 == "ZIP").Item1)))
            {
                Assert.Contains("WM Smartmail/addin.log", zip.EntryFileNames);
            }
        }

        [Fact]
        public async Task TheAddinIsUpToDateWithTheServersVersionAndItsUpdateGoesWhereTheAutoupdaterReadsIt()
        {
            // True means the add-in is already up to date, yet the server still supplies its
            // update package.
            var isUpToDate = await new UpdateService().CheckForUpdates();
            var update = await new ApiCall(new HttpClient()).UpdateAddin();
            var path = UpdateService.SaveAddinUpdate(update.Result);

            Assert.True(isUpToDate);
            // The same AddinUpdate folder under ApplicationData that the autoupdater reads, with
            // the zip named after the version 1.0.0.0.
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WM Smartmail", "Files", "AddinUpdate", "1.0.0.0.zip"), path);
            // The saved zip must be byte for byte the file the fixture serves.
            Assert.Equal(File.ReadAllBytes(_backend.AddinUpdateFile), File.ReadAllBytes(path));
        }

        private static MailItem Send(Application outlook, Account account, string subject)
        {
            // Built through CreateItem and sent from the given account to one recipient; the item
            // is returned so a test can compare it with what the monitoring finds.
            var mailItem = (MailItem)outlook.CreateItem(OlItemType.olMailItem);
            mailItem.Subject = subject;
            mailItem.Body = "Anbei der Entwurf.";
            mailItem.BodyFormat = OlBodyFormat.olFormatPlain;
            mailItem.SendUsingAccount = account;
            mailItem.Recipients.Add("bernd.berger@example.org");
            mailItem.Send();
            return mailItem;
        }

        private static MailItem NewMail(string subject, string body, string attachmentPath = null)
        {
            // A received plain-text mail with one recipient, never sent, with the current time as
            // ReceivedTime.
            var mailItem = new MailItem
            {
                Subject = subject,
                Body = body,
                BodyFormat = OlBodyFormat.olFormatPlain,
                SenderName = "Bernd Berger",
                SenderEmailAddress = "bernd.berger@example.org",
                ReceivedTime = DateTime.Now
            };
            mailItem.Recipients.Add("anna.adler@kanzlei-adler.example");
            if (attachmentPath != null)
            {
                mailItem.Attachments.Add(attachmentPath);
            }
            return mailItem;
        }

        private static string Pdf()
        {
            var builder = new PdfDocumentBuilder();
            // One A4 page with the word Vollmacht in 12-point Helvetica, 72 points (one inch) in
            // from the left and 720 up from the bottom; a standard 14 font needs no embedded font
            // file.
            builder.AddPage(PageSize.A4).AddText("Vollmacht", 12, new PdfPoint(72, 720), builder.AddStandard14Font(Standard14Font.Helvetica));
            // A fixed name in the temp folder, overwritten on each call.
            var path = Path.Combine(Path.GetTempPath(), "Vollmacht.pdf");
            File.WriteAllBytes(path, builder.Build());
            return path;
        }
    }
}
