using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using MailAnalyzer.Smartmail.ReferenceNumberDetector;
using Microsoft.Office.Interop.Outlook;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Valrarix.Aktenfinder.Api;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Mail;
using Valrarix.Aktenfinder.MailImport;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.Properties;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Aktenfinder.Util;
using Valrarix.Aktenfinder.Views.Login;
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
        private readonly RunningBackend _backend;

        public BackendJobsTests(RunningBackend backend)
        {
            _backend = backend;
        }

        [Fact]
        public async Task LogsInWithTheSaltFileKeepsTheTokenAndTheSavedPasswordAndLogsOut()
        {
            Settings.Default.RememberLogin = true;

            await _backend.LogIn();

            Assert.Equal(RunningBackend.User, Settings.Default.CurrentUser);
            Assert.True(Settings.Default.CanAccessLawyerDossiers && Settings.Default.CanModifyRenameTerms);
            Assert.Equal("Anwaltsakten, Insolvenzakten", Settings.Default.DossiersOrder);
            // The saved password logs in again, as at the next start.
            Assert.Equal(HttpStatusCode.OK, (await LoginHelper.LoginWithSavedCredentials()).Status);

            LoginHelper.LogoutCurrentUser();

            Assert.Null(TokenCache.GetJwt());
            Assert.Null(Settings.Default.CurrentUser);
            Assert.False(LoginViewModel.Instance.IsLoggedIn);
        }

        [Fact]
        public async Task AWrongPasswordIsRefused()
        {
            var response = await LoginHelper.Login(RunningBackend.User, "falsch");

            Assert.Equal(HttpStatusCode.Unauthorized, response.Status);
            Assert.Null(response.Token);
        }

        [Fact]
        public async Task ProposesAndFindsTheDossierOfAMailGroupedByDossierType()
        {
            await _backend.LogIn();
            var mail = MailMapper.MailItemToModel(NewMail("Ihr Zeichen " + RunningBackend.LawyerReferenceNumber, "Sehr geehrte Frau Adler, anbei die Unterlagen."));
            var dto = mail.ToDto();
            dto.ReferenceNumbers = new ReferenceNumberDetector().GetReferenceNumbers(MailService.GetMailContentToAnalyze(mail), null, await ReferenceNumberSeparatorCache.GetSeparators());
            var api = new ApiCall(new HttpClient());

            var proposed = await api.Propose(TokenCache.GetJwt(), dto);
            var found = await api.Search(TokenCache.GetJwt(), "Adler Berger");

            Assert.Equal(new[] { RunningBackend.LawyerReferenceNumber }, dto.ReferenceNumbers);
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

            var intoDossier = await api.Assign(TokenCache.GetJwt(), new ImportHelper().CreateAssignDto(mail, false));

            mail.ImportInformation.TransferApp = TransferApp.ScanMacs;
            mail.ImportInformation.Mailboxes = MetaInformationHelper.GetMailboxesForMailboxResponse(await api.Mailboxes(TokenCache.GetJwt()));
            mail.ImportInformation.Mailboxes[1].ImportToScanMacs = true;
            var scanMacsDto = new ImportHelper().CreateAssignDto(mail, false);
            var intoScanMacs = await api.Assign(TokenCache.GetJwt(), scanMacsDto);

            Assert.Equal((HttpStatusCode.OK, HttpStatusCode.OK), (intoDossier.Status, intoScanMacs.Status));
            Assert.Equal(new[] { "Allgemeiner Posteingang" }, scanMacsDto.Mailboxes);
            Assert.NotEmpty(scanMacsDto.Email.EmailTifFiles);
            Assert.NotEmpty(scanMacsDto.Email.Attachments.Single().TifFiles);
            // The mail and its PDF, each a document of the dossier in the general mailbox.
            Assert.Equal("2", RunningBackend.Sql("SELECT count(*) FROM scanmacs.Posteingang p JOIN scanmacs.DokumenteAkten a ON a.DokumentLink = p.DokumentLink WHERE a.AkteMasterLink = :'id' AND p.Benutzer = ''", ("id", RunningBackend.LawyerDossierId)));
            // The transfer dialog marks each imported mail.
            mail.MailItem.AddImportedCategory();
            Assert.Equal("Importiert mit WM Smartmail", mail.MailItem.Categories);
            await MailImportHistoryService.SetImportHistoryForMails(new List<Email> { mail });
            Assert.True(mail.ImportHistory.HasBeenImportedBefore);
            Assert.Contains(RunningBackend.LawyerReferenceNumber, string.Join(" ", mail.ImportHistory.ImportedToDossiers));
        }

        private static MailItem NewMail(string subject, string body, string attachmentPath = null)
        {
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
            builder.AddPage(PageSize.A4).AddText("Vollmacht", 12, new PdfPoint(72, 720), builder.AddStandard14Font(Standard14Font.Helvetica));
            var path = Path.Combine(Path.GetTempPath(), "Vollmacht.pdf");
            File.WriteAllBytes(path, builder.Build());
            return path;
        }
    }
}
