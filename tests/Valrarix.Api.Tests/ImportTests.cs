/*
 * Sends built mails to the dossier assign endpoint and checks in the database and on disk what it
 * leaves behind: history rows and copied files per dossier, scanmacs documents, pages and mailbox
 * rows, import-history records, and the error answer of an import that fails. It also checks two
 * DossierImportHelper methods directly and the last-checked mail date. Each test gives its
 * reference numbers a random Suffix, files its dossiers with Open where they must exist as open
 * cases, builds the request with NewAssignDto and reads the results back with Rows. All imports go
 * through the one user that Importer creates once per process. Test files are generated: PDFs with
 * PdfPig, PNG and TIFF images with System.Drawing, and multipage TIFFs through Ghostscript.
 */
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json;
using Npgsql;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.DataTransfer.Enums;
using Valrarix.DataTransfer.Models;
using Valrarix.DataTransfer.Models.DTOs;
using Xunit;

namespace Valrarix.Api.Tests;

/// <summary>
/// A mail imported into the dossiers' history and into the ScanMACS archive, the import history and the
/// last checked mail date, through the running back end.
/// </summary>
[Collection("Api")]
public class ImportTests(ApiFixture api)
{
    /// <summary>
    /// Root folders the back end writes copied files under; the tests combine them with the
    /// reference number's prefix and its folder name.
    /// </summary>
    private const string Documents = "/var/tmp/racsys/WinMacs/Dokumente";
    private const string InsoDocuments = "/var/tmp/racsys/InsoMacs/Dokumente";

    [Fact]
    public async Task MailAndAttachmentsGoIntoTheHistoryOfAWinMacsAndAnInsoMacsDossier()
    {
        // The node id is passed into NewDossier as a selected register node; each history row of
        // this dossier is then expected to point to it in HistorieBaumCrossPtr.
        var client = await Importer();
        var node = Guid.NewGuid();
        var lawyer = NewDossier(DossierType.Lawyer, "FA-" + Suffix() + "/26", node);
        var inso = NewDossier(DossierType.InsoMacs, "IN-" + Suffix() + "/26");
        await Open(lawyer, inso);
        var dto = NewAssignDto(lawyer, inso);
        // The lawyer dossier's folder holds a brief.pdf already; the insolvency dossier's does not.
        var lawyerDir = Path.Combine(Documents, "FA", lawyer.ReferenceNumber.Replace('-', '_').Replace('/', '_'));
        Directory.CreateDirectory(lawyerDir);
        // An empty brief.pdf here makes the import pick another name for the attachment, which is
        // checked below as brief_1.pdf.
        File.WriteAllBytes(Path.Combine(lawyerDir, "brief.pdf"), []);

        var response = await ApiFixture.Post(client, "v1/wmsmartmail/dossiers/assign", dto);

        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        // Rows are ordered by DateiType, so the expected type and name lists below must stay in
        // that order.
        var rows = await Rows("SELECT DateiType, DateiName, SubDir, GroupID, AutoRel FROM winmacs.HistoriePlus WHERE MasterLink = @id ORDER BY DateiType", ("id", lawyer.Id));
        Assert.Equal(4, rows.Count);
        Assert.Equal(new object[] { (int)RagHistoryType.Pdf, (int)RagHistoryType.EmailFromAfaInfo, (int)RagHistoryType.XInvoice, (int)RagHistoryType.Fremddaten }, rows.Select(r => r[0]));
        // For "FA-1234/26" the stored SubDir is "FA\FA_1234_26\": the first two characters, a
        // backslash, the '_' form of the number and a trailing backslash.
        var subDir = lawyer.ReferenceNumber[..2] + "\\" + lawyer.ReferenceNumber.Replace('-', '_').Replace('/', '_') + "\\";
        Assert.All(rows, r => Assert.Equal(subDir, r[2]));
        Assert.Equal(new[] { "brief_1.pdf", "mail.msg", "rechnung.xml", "bild.png" }, rows.Select(r => r[1]));
        Assert.True(File.Exists(Path.Combine(lawyerDir, "mail.msg")));
        // One cross pointer per history row, 4 in all, each to the node that NewDossier marked as
        // selected.
        Assert.Equal(4, (await Rows("SELECT 1 FROM winmacs.HistorieBaumCrossPtr WHERE MasterMasterLink = @id AND NodeLink = @n", ("id", lawyer.Id), ("n", node))).Count);
        // The insolvency dossier's folder had no brief.pdf, so the attachment keeps its own name
        // there.
        Assert.Equal(new[] { "brief.pdf", "mail.msg", "rechnung.xml", "bild.png" }, (await Rows("SELECT DateiName FROM insomacs.HistoriePlus WHERE MasterLink = @id ORDER BY DateiType", ("id", inso.Id))).Select(r => r[0]));
        Assert.True(File.Exists(Path.Combine(InsoDocuments, "IN", inso.ReferenceNumber.Replace('-', '_').Replace('/', '_'), "rechnung.xml")));
        // One MailItem per mail, looked up by the Email.Id sent as Hash, even though the mail went
        // into two dossiers.
        Assert.Single(await Rows("SELECT 1 FROM ragshared.MailItem WHERE Hash = @h", ("h", dto.Email.Id)));
        // Two distinct import-info rows for that one mail item, one for each of the two dossiers.
        Assert.Equal(2, (await Rows("SELECT DISTINCT i.AutoRel FROM ragshared.MailItemImportInfo i JOIN ragshared.MailItem m ON m.AutoRel = i.MailItemAutoRel WHERE m.Hash = @h", ("h", dto.Email.Id))).Count);
        var detailed = await Read<Dictionary<string, ImportHistory>>(await ApiFixture.Post(client, "v1/wmsmartmail/dossiers/importhistorydetailed", new List<string> { dto.Email.Id }));
        // Both lists are sorted because only which numbers come back is checked, not their order.
        Assert.Equal(new[] { inso.ReferenceNumber, lawyer.ReferenceNumber }.Order(), detailed[dto.Email.Id].ImportedToDossiers.Order());
    }

    [Fact]
    public async Task MailGoesIntoTheScanMacsArchiveWithItsPagesAsTiffsAndIntoTheMailboxes()
    {
        var client = await Importer();
        var lawyer = NewDossier(DossierType.Lawyer, "SC-" + Suffix() + "/26");
        var dto = NewAssignDto(lawyer);
        // Mailboxes holds one named user mailbox and one general mailbox; the query below expects
        // the general one stored with an empty Benutzer.
        dto.ImportToScanMacs = true;
        dto.Mailboxes = ["Allgemeiner Posteingang", "IMP8"];
        // The Suchbegriff of the mail's document is this name without its extension, so the suffix
        // gives it a different value in each run.
        dto.Email.EmailMsgFileName = "scan" + Suffix() + ".msg";
        // Real PDF and PNG bytes replace the defaults of NewAssignDto, whose brief.pdf and
        // bild.png bytes are not valid files and could not be converted into pages here.
        dto.Email.EmailPdfFile = Pdf(2);
        dto.Email.Attachments[0].File = Pdf(1);
        dto.Email.Attachments[1].File = Png();
        dto.Email.Attachments.Add(new EmailAttachmentDto { FileName = "scan.tif", DisplayName = "scan.tif", FileType = AttachmentFileType.Tiff, File = MultipageTiff(3) });

        var response = await ApiFixture.Post(client, "v1/wmsmartmail/dossiers/assign", dto);

        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        // Five documents: the mail's PDF, brief.pdf, bild.png, rechnung.xml and scan.tif.
        var documents = await Rows("SELECT d.AutoRel, d.Suchbegriff, d.DokumentArt, a.RegisterNr FROM scanmacs.Dokumente d JOIN scanmacs.DokumenteAkten a ON a.DokumentLink = d.AutoRel WHERE a.AkteMasterLink = @id", ("id", lawyer.Id));
        Assert.Equal(5, documents.Count);
        // Every document is expected with DokumentArt 1 and RegisterNr "I" followed by the
        // reference number, e.g. "ISC-1234/26".
        Assert.All(documents, d => Assert.Equal((1, "I" + lawyer.ReferenceNumber), ((int)d[2], (string)d[3])));
        // Pages per document: the mail's PDF 2, the PDF 1, the image 1, the multipage TIFF 3, the XML none; each has its native file.
        var pages = await Rows("SELECT d.Suchbegriff, count(*) FILTER (WHERE i.SeitenTyp = 0), count(*) FILTER (WHERE i.SeitenTyp = 2), count(s.Bilddaten), min(i.Memo) FROM scanmacs.Dokumente d JOIN scanmacs.DokumenteAkten a ON a.DokumentLink = d.AutoRel JOIN scanmacs.SeitenInfo i ON i.DokumentLink = d.AutoRel LEFT JOIN scanmacs.SeitenDaten s ON s.SeitenInfoLink = i.AutoRel WHERE a.AkteMasterLink = @id GROUP BY d.Suchbegriff ORDER BY d.Suchbegriff", ("id", lawyer.Id));
        // Each entry reads Suchbegriff:pages of type 0:rows of type 2:image rows; "scan:3:1:3" is
        // the three-page TIFF, and "rechnung:0:1:0" is the XML with no image page.
        Assert.Equal(new[] { "bild:1:1:1", "brief:1:1:1", "rechnung:0:1:0", "scan:3:1:3", Path.GetFileNameWithoutExtension(dto.Email.EmailMsgFileName) + ":2:1:2" }.Order(),
            pages.Select(p => $"{p[0]}:{p[1]}:{p[2]}:{p[3]}").Order());
        // min(i.Memo) holds a path for each document; the file at that path must exist.
        Assert.All(pages, p => Assert.True(File.Exists((string)p[4]), (string)p[4]));
        Assert.Equal(new[] { "", "IMP8" }, (await Rows("SELECT DISTINCT Benutzer FROM scanmacs.Posteingang p JOIN scanmacs.DokumenteAkten a ON a.DokumentLink = p.DokumentLink WHERE a.AkteMasterLink = @id ORDER BY 1", ("id", lawyer.Id))).Select(r => r[0]));
        // One history row of type ScanMACS in the lawyer dossier for each of the five archived
        // documents.
        Assert.Equal(5, (await Rows("SELECT 1 FROM winmacs.HistoriePlus WHERE MasterLink = @id AND DateiType = @t", ("id", lawyer.Id), ("t", (int)RagHistoryType.ScanMACS))).Count);
        // All five documents were put into mailboxes, counted as distinct DokumentLink values.
        Assert.Equal(5, (await Rows("SELECT DISTINCT p.DokumentLink FROM scanmacs.Posteingang p JOIN scanmacs.DokumenteAkten a ON a.DokumentLink = p.DokumentLink WHERE a.AkteMasterLink = @id", ("id", lawyer.Id))).Count);
    }

    [Fact]
    public async Task ImportHistoryTellsWhichMailsWereImportedAndWhere()
    {
        var client = await Importer();
        var lawyer = NewDossier(DossierType.Lawyer, "HI-" + Suffix() + "/26");
        await Open(lawyer);
        var intoDossier = NewAssignDto(lawyer);
        // Attachments are cleared so that only the mail itself is imported.
        intoDossier.Email.Attachments.Clear();
        // A request with no dossiers; with ImportToScanMacs set, it is expected to count as
        // archived without a dossier.
        var intoArchive = NewAssignDto();
        intoArchive.ImportToScanMacs = true;
        intoArchive.Email.EmailMsgFileName = "archiv" + Suffix() + ".msg";
        intoArchive.Email.EmailTifFiles = [Tiff()];
        intoArchive.Email.Attachments.Clear();
        // A hash that is never sent to assign, so both history endpoints should report it as not
        // imported.
        var notImported = Guid.NewGuid().ToString("N");
        foreach (var dto in new[] { intoDossier, intoArchive })
        {
            var response = await ApiFixture.Post(client, "v1/wmsmartmail/dossiers/assign", dto);
            Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        }
        var hashes = new List<string> { intoDossier.Email.Id, intoArchive.Email.Id, notImported };

        var imported = await Read<Dictionary<string, bool>>(await ApiFixture.Post(client, "v1/wmsmartmail/dossiers/importhistory", hashes));
        var detailed = await Read<Dictionary<string, ImportHistory>>(await ApiFixture.Post(client, "v1/wmsmartmail/dossiers/importhistorydetailed", hashes));

        // Results are read in the order of hashes, so the expected flags line up with dossier
        // import, archive import and never imported.
        Assert.Equal(new[] { true, true, false }, hashes.Select(h => imported[h]));
        Assert.Equal([lawyer.ReferenceNumber], detailed[intoDossier.Email.Id].ImportedToDossiers);
        Assert.False(detailed[intoDossier.Email.Id].ImportedToScanMacsWithoutDossier);
        Assert.True(detailed[intoArchive.Email.Id].ImportedToScanMacsWithoutDossier);
        Assert.Empty(detailed[intoArchive.Email.Id].ImportedToDossiers);
        Assert.False(detailed[notImported].HasBeenImportedBefore);
    }

    [Fact]
    public async Task LastCheckedMailDateOnlyMovesForward()
    {
        // A user of its own, so the stored date cannot be changed by another test's logins.
        var id = await ApiFixture.AddUser("IMP8D", "geheim", ApiFixture.SmartMailRight);
        var client = await api.LoggedInClient("IMP8D", "geheim");
        var first = new DateTime(2026, 4, 1, 8, 30, 0);

        // Read before any update, while no date is stored; its answer is checked further down.
        var none = await ApiFixture.Post(client, "v1/wmsmartmail/dossiers/getlastcheckedmaildate");
        // The earlier date in the middle must not replace the stored one; the third one moves it
        // on to first + 2 h.
        foreach (var date in new[] { first, first.AddDays(-1), first.AddHours(2) })
        {
            Assert.Equal(HttpStatusCode.OK, (await ApiFixture.Post(client, "v1/wmsmartmail/dossiers/updatelastcheckedmaildate", date)).StatusCode);
        }

        // With no date stored the answer is empty (204), which the client takes as no date.
        Assert.Equal((HttpStatusCode.NoContent, ""), (none.StatusCode, await none.Content.ReadAsStringAsync()));
        Assert.Equal(first.AddHours(2), await Read<DateTime?>(await ApiFixture.Post(client, "v1/wmsmartmail/dossiers/getlastcheckedmaildate")));
        // Exactly one row per user, holding the latest date sent.
        Assert.Equal([first.AddHours(2)], (await Rows("SELECT LastCheckedMailDate FROM ragshared.MailImportHistory WHERE UserId = @id", ("id", id))).Select(r => r[0]));
    }

    [Theory]
    [InlineData(AttachmentFileType.Doc, RagHistoryType.DocWord)]
    [InlineData(AttachmentFileType.Xml, RagHistoryType.Fremddaten)]
    [InlineData(AttachmentFileType.Jpg, RagHistoryType.Fremddaten)]
    public void AttachmentTypeGivesTheHistoryType(AttachmentFileType fileType, RagHistoryType historyType)
    {
        // The file is small invoice-like XML without a namespace; for the Xml case the expected
        // type is Fremddaten, whereas the namespaced rechnung.xml in the first test is expected as
        // XInvoice.
        var attachment = new EmailAttachmentDto { FileType = fileType, File = Encoding.UTF8.GetBytes("<Invoice><ID>1</ID></Invoice>") };

        Assert.Equal(historyType, DossierImportHelper.GetHistoryTypeForFileType(fileType, attachment));
    }

    /// <summary>
    /// "AB-12/3" gives "AB\AB_12_3\"; for the insolvency type, ':' and ' ' become '_' as well, so
    /// "A:1 2" gives "A_\A_1_2" with no trailing backslash.
    /// </summary>
    [Theory]
    [InlineData(DossierType.Lawyer, "AB-12/3", "AB\\AB_12_3\\")]
    [InlineData(DossierType.InsoMacs, "A:1 2", "A_\\A_1_2")]
    public void DocumentSubfolderIsBuiltFromTheReferenceNumber(DossierType type, string referenceNumber, string subDir)
    {
        Assert.Equal(subDir, DossierImportHelper.GetSubDirForRefNumber(new Dossier { Type = type, ReferenceNumber = referenceNumber }));
    }

    [Fact]
    public async Task ImportThatFailsPartWayAnswersWithItsError()
    {
        var client = await Importer();
        var dto = NewAssignDto();
        dto.ImportToScanMacs = true;
        dto.Email.EmailMsgFileName = "defekt" + Suffix() + ".msg";
        // A valid TIFF of the mail is archived first; the attachment labelled PDF holds the bytes
        // "no pdf", so its conversion is the step that fails.
        dto.Email.EmailTifFiles = [Tiff()];
        dto.Email.Attachments = [new EmailAttachmentDto { FileName = "anhang.pdf", DisplayName = "Anhang.pdf", FileType = AttachmentFileType.Pdf, File = Encoding.ASCII.GetBytes("no pdf") }];

        var response = await ApiFixture.Post(client, "v1/wmsmartmail/dossiers/assign", dto);

        // The failure comes back as a 500 whose body is an AssignResponse with an error message,
        // not as an empty body.
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        var answer = JsonConvert.DeserializeObject<AssignResponse>(await response.Content.ReadAsStringAsync());
        Assert.StartsWith("Beim Importieren der E-Mail ist ein Fehler aufgetreten. Bei der Konvertierung der Datei 'Anhang.pdf' ist ein Fehler aufgetreten", answer.Error.Message);
        // The mail itself was archived before the attachment failed; it is not recorded as imported.
        Assert.Single(await Rows("SELECT 1 FROM scanmacs.Dokumente WHERE Suchbegriff = @s", ("s", Path.GetFileNameWithoutExtension(dto.Email.EmailMsgFileName))));
        Assert.False((await Read<Dictionary<string, bool>>(await ApiFixture.Post(client, "v1/wmsmartmail/dossiers/importhistory", new List<string> { dto.Email.Id })))[dto.Email.Id]);
    }

    /// <summary>Files the dossiers as open ones of their product and refreshes the caches.</summary>
    private static async Task Open(params Dossier[] dossiers)
    {
        // Lawyer dossiers go into winmacs.Akten keyed by RegNr, every other type into
        // insomacs.InsoAkte keyed by SuchBegriff, all with StatusKz 0.
        foreach (var dossier in dossiers)
        {
            var (table, number) = dossier.Type == DossierType.Lawyer ? ("winmacs.Akten", "RegNr") : ("insomacs.InsoAkte", "SuchBegriff");
            await ApiFixture.AddDossier(table, number, dossier.Id, dossier.ReferenceNumber, "Muster", 0);
        }
        // A forced refresh after inserting makes the back end's caches hold these dossiers before
        // the test posts to assign.
        ApiFixture.RefreshCaches(true);
    }

    private static byte[] Tiff()
    {
        // A blank 40 × 30 bitmap saved as a one-page TIFF.
        using var bitmap = new Bitmap(40, 30);
        using var stream = new MemoryStream();
        bitmap.Save(stream, ImageFormat.Tiff);
        return stream.ToArray();
    }

    private static byte[] Pdf(int pages)
    {
        var builder = new PdfDocumentBuilder();
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        for (var i = 1; i <= pages; i++)
        {
            // Each page shows "Seite n", so a PDF of n pages is expected to give n pages when
            // archived.
            builder.AddPage(PageSize.A4).AddText("Seite " + i, 12, new PdfPoint(72, 720), font);
        }
        return builder.Build();
    }

    private static byte[] Png()
    {
        using var bitmap = new Bitmap(40, 30);
        using var stream = new MemoryStream();
        bitmap.Save(stream, ImageFormat.Png);
        return stream.ToArray();
    }

    private static byte[] MultipageTiff(int pages)
    {
        // Ghostscript renders the PDF into a G4 TIFF at 72 dpi, one TIFF page per PDF page; gs
        // must be on the PATH, and the temporary folder is deleted once the bytes are read.
        var dir = Directory.CreateTempSubdirectory("import-tiff").FullName;
        File.WriteAllBytes(Path.Combine(dir, "in.pdf"), Pdf(pages));
        using (var gs = Process.Start("gs", $"-q -sDEVICE=tiffg4 -r72 -o \"{dir}/scan.tif\" \"{dir}/in.pdf\""))
        {
            gs.WaitForExit();
        }
        var bytes = File.ReadAllBytes(Path.Combine(dir, "scan.tif"));
        Directory.Delete(dir, true);
        return bytes;
    }

    /// <summary>
    /// Static, so the user is inserted once per process even though xUnit creates a new instance of
    /// this class for each test.
    /// </summary>
    private static Task<Guid> _importer;

    /// <summary>One user imports in all tests here: the licence pool of the tests is small.</summary>
    private async Task<HttpClient> Importer()
    {
        // The first call stores the insert Task, and later calls only await that same Task.
        await (_importer ??= ApiFixture.AddUser("IMP8", "geheim", ApiFixture.SmartMailRight, ApiFixture.LawyerDossiersRight));
        return await api.LoggedInClient("IMP8", "geheim");
    }

    /// <summary>
    /// A number from 1000 to 9998, as Next's upper bound is exclusive.
    /// </summary>
    private static string Suffix() => Random.Shared.Next(1000, 9999).ToString();

    /// <summary>
    /// Each given node id becomes a register node marked as selected.
    /// </summary>
    private static Dossier NewDossier(DossierType type, string referenceNumber, params Guid[] selectedNodes) => new()
    {
        Id = Guid.NewGuid(),
        Type = type,
        ReferenceNumber = referenceNumber,
        Case = "Muster ./. Beispiel",
        DocumentCategory = new DocumentCategory { Id = Guid.NewGuid(), Description = "Schriftverkehr" },
        RegisterNodes = new(selectedNodes.Select(n => new RegisterNode { Id = n, IsSelected = true }))
    };

    /// <summary>
    /// The mail carries three attachments by default (PDF, PNG, XML); tests replace or clear them
    /// as they need.
    /// </summary>
    private static AssignDto NewAssignDto(params Dossier[] dossiers) => new()
    {
        Dossiers = dossiers.ToList(),
        Email = new EmailDto
        {
            Id = Guid.NewGuid().ToString("N"),
            Sender = "mandant@example.org",
            Recipient = "kanzlei@example.org",
            Subject = "Rechnung",
            DateSent = new DateTime(2026, 3, 2, 10, 0, 0),
            DateReceived = new DateTime(2026, 3, 2, 10, 1, 0),
            DateImport = new DateTime(2026, 3, 2, 11, 0, 0),
            Direction = MailDirection.Incoming,
            Event = "E-Mail: Rechnung",
            ImportEmail = true,
            EmailFileName = "mail",
            EmailMsgFileName = "mail.msg",
            EmailMsgFile = Encoding.ASCII.GetBytes("msg"),
            Attachments =
            [
                new EmailAttachmentDto { FileName = "brief.pdf", DisplayName = "brief.pdf", FileType = AttachmentFileType.Pdf, File = Encoding.ASCII.GetBytes("%PDF-1.4") },
                new EmailAttachmentDto { FileName = "bild.png", DisplayName = "bild.png", FileType = AttachmentFileType.Png, File = [1, 2, 3] },
                new EmailAttachmentDto { FileName = "rechnung.xml", DisplayName = "rechnung.xml", FileType = AttachmentFileType.Xml, File = Encoding.UTF8.GetBytes(XInvoice) }
            ]
        }
    };

    /// <summary>
    /// An XML invoice in the UBL Invoice namespace; with it, rechnung.xml is expected to be filed
    /// as XInvoice rather than Fremddaten.
    /// </summary>
    private const string XInvoice =
        "<Invoice xmlns=\"urn:oasis:names:specification:ubl:schema:xsd:Invoice-2\" xmlns:cac=\"urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2\" xmlns:cbc=\"urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2\">" +
        "<cbc:CustomizationID>urn:cen.eu:en16931:2017#compliant#urn:xeinkauf.de:kosit:xrechnung_2.3</cbc:CustomizationID><cbc:ID>R-1</cbc:ID><cbc:IssueDate>2026-03-01</cbc:IssueDate><cbc:DocumentCurrencyCode>EUR</cbc:DocumentCurrencyCode>" +
        "<cac:AccountingSupplierParty><cac:Party><cac:PartyLegalEntity><cbc:RegistrationName>Kanzlei Muster</cbc:RegistrationName></cac:PartyLegalEntity></cac:Party></cac:AccountingSupplierParty>" +
        "<cac:AccountingCustomerParty><cac:Party><cac:PartyLegalEntity><cbc:RegistrationName>Firma Beispiel</cbc:RegistrationName></cac:PartyLegalEntity></cac:Party></cac:AccountingCustomerParty>" +
        "<cac:LegalMonetaryTotal><cbc:PayableAmount currencyID=\"EUR\">119.00</cbc:PayableAmount></cac:LegalMonetaryTotal>" +
        "<cac:InvoiceLine><cbc:ID>1</cbc:ID><cbc:InvoicedQuantity unitCode=\"HUR\">1</cbc:InvoicedQuantity><cbc:LineExtensionAmount currencyID=\"EUR\">100.00</cbc:LineExtensionAmount><cac:Item><cbc:Name>Beratung</cbc:Name></cac:Item></cac:InvoiceLine></Invoice>";

    /// <summary>
    /// Fails the test unless the status is 200 before it deserializes the body.
    /// </summary>
    private static async Task<T> Read<T>(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Returns every row as an object[] in the query's column order, with values boxed as Npgsql
    /// reads them; this is why the asserts compare them with (int) casts and strings.
    /// </summary>
    private static async Task<List<object[]>> Rows(string sql, params (string Name, object Value)[] parameters)
    {
        await using var connection = new NpgsqlConnection("Host=127.0.0.1;Port=16000;Database=nexusdb;Username=rag");
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        foreach (var (name, value) in parameters)
        {
            command.Parameters.AddWithValue(name, value);
        }
        var rows = new List<object[]>();
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
        }
        return rows;
    }
}

internal static class NpgsqlTimestamps
{
    /// <summary>
    /// The NexusDB stand-in writes DATETIME values as plain timestamps through Npgsql's legacy switch, set when its
    /// factory is first used; the fixture's own Npgsql calls come first in this process, so the switch is set here.
    /// </summary>
    [ModuleInitializer]
    internal static void Init() => AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
}
