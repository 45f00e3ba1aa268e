/*
 * Imports an assigned email and its attachments either into ScanMACS or into the application
 * databases of the target dossiers. In the ScanMACS path, the mail and attachments are turned into
 * TIFF pages in per-document working directories and stored through ScanMacsHelper. HistoriePlus
 * rows are then written into the WinMACS and InsoMACS dossier databases. In the other path, the
 * .msg file and attachments are saved under a subdirectory built from the dossier's reference
 * number, and HistoriePlus rows are written into that product's database. Both paths end by adding
 * the mail to the mail cache, the mail import info cache and the HistoriePlus cache, and then
 * writing mail import history entries. EmailMsgFileName and attachment FileName values are
 * overwritten in place during an import, so steps that read a name must run before the step that
 * replaces it.
 */
using Microsoft.IdentityModel.Tokens;
using Valrarix.Api.Interfaces;
using Valrarix.Api.Types;
using Valrarix.Api.Util;
using Valrarix.Components.DataAccess;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using Valrarix.Components.TIFFEncoder;
using Valrarix.DataTransfer.Enums;
using Valrarix.DataTransfer.Models;
using Valrarix.DataTransfer.Models.DTOs;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using User = Valrarix.Aktenfinder.Tools.Models.User;

namespace Valrarix.Api.Aktenfinder.Helpers;

public class DossierImportHelper
{
    /// <summary>
    /// The alias used for the dossier-database connections in SaveEmail and SaveAttachment. The
    /// ScanMACS path and WriteScanMacsEmailToHistoriePlus always pass RagDbAliasType.AppDb instead
    /// of this field.
    /// </summary>
    private readonly RagDbAliasType _ragDbAliasTypeDossierImport = RagDbAliasType.AppDb;
    /// <summary>
    /// Each of these characters is replaced by '_' when a reference number is turned into a folder
    /// name, so "AB 12" becomes "AB_12".
    /// </summary>
    private static readonly char[] SpecialCharsSubDir = [':', '/', '\\', ',', '-', '*', '?', '"', '|', '<', '>', ' '];
    private readonly MailImportHistoryHelper _mailImportHistoryHelper;
    private readonly ScanMacsHelper _scanMacsHelper;
    private readonly ScanMacsPageLinkHelper _scanMacsPageLinkHelper;

    /// <summary>
    /// Uses default helpers, and the alias keeps its AppDb default.
    /// </summary>
    public DossierImportHelper()
    {
        _mailImportHistoryHelper = new MailImportHistoryHelper();
        _scanMacsHelper = new ScanMacsHelper();
        _scanMacsPageLinkHelper = new ScanMacsPageLinkHelper();
    }

    /// <summary>
    /// Lets the database alias and the page-link helper be supplied. The ScanMacsHelper gets the
    /// same alias, while MailImportHistoryHelper is always created with its default constructor.
    /// </summary>
    internal DossierImportHelper(RagDbAliasType aliasType, ScanMacsPageLinkHelper scanMacsPageLinkHelper)
    {
        _ragDbAliasTypeDossierImport = aliasType;
        _mailImportHistoryHelper = new MailImportHistoryHelper();
        _scanMacsHelper = new ScanMacsHelper(aliasType);
        _scanMacsPageLinkHelper = scanMacsPageLinkHelper;
    }

    /// <summary>
    /// Order matters here: ids are created first, then the mail's TIFF pages are produced. Next
    /// come the OLE files, then the mail document and its dossier history rows, then the
    /// attachments, and only after all of that the cache and history entries. Any exception stops
    /// the sequence, and steps already done are not undone.
    /// </summary>
    public void SaveEmailToScanMacs(User user, AssignDto assignDto)
    {
        // Runs before DocumentId or GroupId values of the email and attachments are read below.
        assignDto.CreateScanMacsImportIds();

        var ghostScriptPath = PathHelper.GhostScriptFullPath();
        var fileDirPath = PathHelper.FileDir;
        var inputFilePath = string.Empty;
        var outputFilePath = string.Empty;
        var seitenDatenLinksInfo = new SeitenDatenLinksInfo();
        // Decided once per import and passed to every StoreScanMacsDocument call, for the mail and
        // for each attachment. Pid is fetched only when entries must be created.
        seitenDatenLinksInfo.MustCreateEntries = _scanMacsPageLinkHelper.MustCreateSeitenDatenLinksEntries();
        if (seitenDatenLinksInfo.MustCreateEntries)
        {
            seitenDatenLinksInfo.Pid = _scanMacsPageLinkHelper.GetTablePageId();
        }

        try
        {
            // When FileDir is empty, both paths stay empty strings, and "mail.pdf" further down
            // becomes a relative name. For example, FileDir "C:\w" and DocumentId g give
            // "C:\w\g\in" and "C:\w\g\out".
            if (!fileDirPath.IsNullOrEmpty())
            {
                inputFilePath = Path.Combine(fileDirPath, assignDto.Email.DocumentId.ToString(), "in");
                outputFilePath = Path.Combine(fileDirPath, assignDto.Email.DocumentId.ToString(), "out");
                Directory.CreateDirectory(inputFilePath);
                Directory.CreateDirectory(outputFilePath);
            }
        }
        catch (Exception ex)
        {
            DI.Resolve<NLog.ILogger>().Error(ex, "Error creating ScanMACS directories.");
            // Rethrown after logging, so nothing is stored when the directories cannot be created.
            throw;
        }

        if (assignDto.Email.ImportEmail)
        {
            var inputFileName = Path.Combine(inputFilePath, "mail.pdf");
            // Pages supplied by the caller are written directly as "mail_Tif1.tif",
            // "mail_Tif2.tif", and so on. Otherwise the PDF bytes are saved and GhostScript
            // converts them into the out directory.
            if(assignDto.Email.EmailTifFiles != null)
            {
                SaveTifSinglePages(inputFileName, outputFilePath, assignDto.Email.EmailTifFiles);
            }
            else
            {
                inputFileName = Valrarix.Aktenfinder.Tools.FileHelper.SaveByteArrayToFile(
                assignDto.Email.EmailPdfFile, inputFileName, true);
                // If the value returned by the save is already a rooted path, Path.Combine returns
                // it unchanged.
                inputFileName = Path.Combine(inputFilePath, inputFileName);
                var wrapper = new RagGhostScriptWrapper(ghostScriptPath);
                wrapper.ConvertPdfToTiff(inputFileName, assignDto.Email.EmailFileName, outputFilePath, null, null);
            }
        }
        // Filled by SaveFilesToOleDir and looked up by the current EmailMsgFileName and attachment
        // FileName values. A name missing from the map makes the indexer throw
        // KeyNotFoundException.
        var oleFileMappings = new Dictionary<string, string>();
        _scanMacsHelper.SaveFilesToOleDir(assignDto, oleFileMappings);

        if (assignDto.Email.ImportEmail)
        {
            // The mapping lookup uses EmailMsgFileName before WriteScanMacsEmailToHistoriePlus
            // replaces it with the braced document id.
            _scanMacsHelper.StoreScanMacsDocument(assignDto, user, assignDto.Email.DocumentId, assignDto.Email.EmailMsgFileName, oleFileMappings[assignDto.Email.EmailMsgFileName], false, seitenDatenLinksInfo);
            _scanMacsHelper.CreateMailboxDbEntries(assignDto, assignDto.Email.DocumentId);

            if (assignDto.Dossiers.Any())
            {
                // Each dossier gets its own connection and transaction. Every iteration writes the
                // same braced id into EmailMsgFileName, and that value is what the mail cache
                // receives afterwards.
                Parallel.ForEach(assignDto.Dossiers, dossier =>
                {
                    // Write a HistoriePlus entry for the email in each dossier.
                    WriteScanMacsEmailToHistoriePlus(user, assignDto, dossier, assignDto.Email.DocumentId, dossier.GroupId);
                });
            }
        }

        if (assignDto.Email.Attachments.Count > 0)
        {
            SaveAttachmentsToScanMacs(user, assignDto, oleFileMappings, seitenDatenLinksInfo);
        }

        // One timestamp is shared by all cache and history entries of this import, so they carry
        // identical times.
        var timeNow = DateTime.Now;
        var mailImportInfo = DI.Resolve<IMailCacheAdmin>().Add(user, assignDto.Email, dateTimeNow: timeNow);
        // Item2 is the mail item's AutoRel, and every following cache and history entry is keyed
        // to it.
        if (mailImportInfo.Item2 == null) throw new ArgumentNullException("Item2", "AutoRel of MailItem cannot be null.");
        // With dossiers, there is one import-info entry and one HistoriePlus cache entry per
        // dossier, keyed by HistoriePlusId. Without dossiers, a single entry is keyed by the
        // email's GroupId with a null dossier.
        if (assignDto.Dossiers.Any())
        {
            foreach (var dossier in assignDto.Dossiers)
            {
                DI.Resolve<IMailImportInfoCacheAdmin>().Add(user, mailImportInfo.Item2, dossier.HistoriePlusId, RagProduct.ScanMACS, dateTimeNow: timeNow);
                DI.Resolve<IHistoriePlusCacheAdmin>().Add(dossier.HistoriePlusId, dossier);
            }
        }
        else
        {
            DI.Resolve<IMailImportInfoCacheAdmin>().Add(user, mailImportInfo.Item2, assignDto.Email.GroupId, RagProduct.ScanMACS, dateTimeNow: timeNow);
            DI.Resolve<IHistoriePlusCacheAdmin>().Add(assignDto.Email.GroupId, null);
        }

        // The history entries use the same keys as the cache entries above.
        if (assignDto.Dossiers.Any())
        {
            foreach (var dossier in assignDto.Dossiers)
            {
                _mailImportHistoryHelper.CreateMailImportHistoryEntries(user, assignDto, RagProduct.ScanMACS, mailImportInfo, dossier.HistoriePlusId, timeNow: timeNow);
            }
        }
        else
        {
            _mailImportHistoryHelper.CreateMailImportHistoryEntries(user, assignDto, RagProduct.ScanMACS, mailImportInfo, assignDto.Email.GroupId, timeNow: timeNow);
        }
    }

    /// <summary>
    /// Opens a connection on the dossier type's product database, always with the AppDb alias. The
    /// GroupId that the caller passes becomes the AutoRel of the email's HistoriePlus row. ScanMACS
    /// attachment rows later use that same dossier.GroupId as their GroupID, which links them to
    /// this row. The row is stamped with DateTime.Now rather than the import's shared timestamp.
    /// </summary>
    private static void WriteScanMacsEmailToHistoriePlus(User user, AssignDto assignDto, Dossier dossier, Guid documentAutoRel, Guid eMailGroupId)
    {
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        using var connection = dataAccess.GetNexusDbConnection(
            DossierTypeHelper.ContextForDossierType(
                dossier.Type), RagDbAliasType.AppDb);
        using var transaction = connection.BeginTransaction();

        try
        {
            // The row's DateiName becomes the document id in upper case inside braces, for example
            // "{3F2504E0-4F89-11D3-9A0C-0305E82C3301}".
            assignDto.Email.EmailMsgFileName = $"{{{documentAutoRel.ToString().ToUpper()}}}";
            WriteEMailToHistoriePlusDb(user, assignDto, dossier, eMailGroupId, DateTime.Now, connection, transaction, RagHistoryType.ScanMACS);

            transaction.Commit();
        }
        catch (Exception ex)
        {
            transaction.Rollback();
            DI.Resolve<NLog.ILogger>().Error(ex, "Error writing HistoriePlus data.");
            throw;
        }
    }

    public virtual void SaveEmailToFachanwendung(User user, AssignDto assignDto, DateTime? timeNow = null)
    {
        // The dossiers are imported one after the other, each with its own connection and
        // transaction and with the mail's and the attachments' own file names. A failure in one
        // dossier does not roll back the others.
        var emailMsgFileName = assignDto.Email.EmailMsgFileName;
        // Captures the names before any dossier is processed, because SaveEmail and SaveAttachment
        // overwrite them with the names returned by the file save. A null attachment list gives an
        // empty capture.
        var attachmentFileNames = assignDto.Email.Attachments?.Select(attachment => (attachment, attachment.FileName)).ToList() ?? [];
        foreach (var dossier in assignDto.Dossiers)
        {
            // Restores the captured names, so the second and later dossiers start from the names
            // the caller sent rather than the names saved for the previous dossier.
            assignDto.Email.EmailMsgFileName = emailMsgFileName;
            attachmentFileNames.ForEach(entry => entry.attachment.FileName = entry.FileName);
            var product = DossierTypeHelper.ContextForDossierType(dossier.Type);
            ImportMailToDossier(user, assignDto, dossier, product, timeNow: timeNow);
        }
    }

    /// <summary>
    /// One new AutoRel per dossier serves three roles: the email row's key, the GroupID of the
    /// attachment rows when the email is imported, and the key of the cache entries. The email and
    /// the attachments commit in separate transactions. If the attachments fail, the committed
    /// email row stays and no cache entries are added.
    /// </summary>
    private void ImportMailToDossier(User user, AssignDto assignDto, Dossier dossier, RagProduct product, DateTime? timeNow = null)
    {
        var autoRelHistoriePlus = Guid.NewGuid();
        // Set before any save, because both the file location and the SubDir column read it.
        dossier.SubDir = GetSubDirForRefNumber(dossier);
        if (assignDto.Email.ImportEmail)
        {
            SaveEmail(user, assignDto, dossier, product, autoRelHistoriePlus, timeNow: timeNow);
        }

        if (assignDto.Email.Attachments is { Count: > 0 })
        {
            SaveAttachment(user, assignDto, dossier, product, autoRelHistoriePlus, assignDto.Email.ImportEmail, timeNow: timeNow);
        }

        var cacheTimestamp = DateTime.Now;
        // The caches use this new timestamp. The HistoriePlus rows use the caller's timeNow, or
        // DateTime.Now when that is null.
        var mailImportInfo = DI.Resolve<IMailCacheAdmin>().Add(user, assignDto.Email, dateTimeNow: cacheTimestamp);
        if (mailImportInfo.Item2 == null) throw new ArgumentNullException("Item2", "AutoRel of MailItem cannot be null.");
        DI.Resolve<IMailImportInfoCacheAdmin>().Add(user, mailImportInfo.Item2, autoRelHistoriePlus, product, dateTimeNow: cacheTimestamp);
        DI.Resolve<IHistoriePlusCacheAdmin>().Add(autoRelHistoriePlus, dossier);
        _mailImportHistoryHelper.CreateMailImportHistoryEntries(user, assignDto, product, mailImportInfo, autoRelHistoriePlus, timeNow: cacheTimestamp);
    }

    /// <summary>
    /// Saves the .msg bytes into the product's document directory under the dossier's SubDir. The
    /// returned name is stored back into EmailMsgFileName, and that name becomes the DateiName of
    /// the row. The rollback covers only the database rows, not the saved file.
    /// </summary>
    private void SaveEmail(User user, AssignDto assignDto, Dossier dossier, RagProduct product, Guid autoRelHistoriePlus, DateTime? timeNow = null)
    {
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        using var connection = dataAccess.GetNexusDbConnection(product, _ragDbAliasTypeDossierImport);
        using var transaction = connection.BeginTransaction();

        try
        {
            // Path.GetFileName strips any directory part, so "C:\tmp\mail.msg" is saved as
            // "mail.msg".
            assignDto.Email.EmailMsgFileName = Valrarix.Aktenfinder.Tools.FileHelper.SaveByteArrayToFile(
                assignDto.Email.EmailMsgFile, PathHelper.GetDocumentDir(product), dossier.SubDir, Path.GetFileName(assignDto.Email.EmailMsgFileName));

            WriteEMailToHistoriePlusDb(user, assignDto, dossier, autoRelHistoriePlus, timeNow, connection, transaction, RagHistoryType.EmailFromAfaInfo);

            transaction.Commit();
        }
        catch (Exception ex)
        {
            transaction.Rollback();

            DI.Resolve<NLog.ILogger>().Error(ex, "Error saving email in database.");
            throw;
        }
    }

    /// <summary>
    /// Shared by both import paths. The history row and its register-node rows go through the
    /// caller's connection and transaction, so they commit or roll back together.
    /// </summary>
    private static void WriteEMailToHistoriePlusDb(User user, AssignDto assignDto, Dossier dossier, Guid autoRelHistoriePlus, DateTime? timeNow, IRagDbConnection connection, IDbTransaction transaction, RagHistoryType historyType)
    {
        using var command = CreateHistoriePlusCommandEmail(connection, assignDto, dossier, user, autoRelHistoriePlus, historyType, timeNow);
        connection.ExecuteNonQuery(command, transaction);
        if (dossier.GetSelectedRegisterNodes().Any())
        {
            CreateRegisterNodeEntries(user, dossier, autoRelHistoriePlus, connection, transaction, timeNow);
        }
    }

    /// <summary>
    /// The caller passes ImportEmail as isChild, so attachments point at the email's row when the
    /// email is imported. Otherwise a fresh id is made here, but the attachment command writes
    /// Guid.Empty as GroupID whenever ImportEmail is false.
    /// </summary>
    private void SaveAttachment(User user, AssignDto assignDto, Dossier dossier, RagProduct product, Guid autoRelHistoriePlus, bool isChild, DateTime? timeNow = null)
    {
        var autoRelGroup = isChild ? autoRelHistoriePlus : Guid.NewGuid();

        using var dataAccess = DI.Resolve<IRagDataAccess>();
        using var connection = dataAccess.GetNexusDbConnection(product, _ragDbAliasTypeDossierImport);
        using var transaction = connection.BeginTransaction();

        try
        {
            // All attachments of one dossier share one transaction. A failing attachment rolls
            // back the rows of the attachments before it, though their saved files remain.
            foreach (var attachment in assignDto.Email.Attachments)
            {
                var autoRelHistorie = Guid.NewGuid();
                // The saved name replaces FileName and becomes the row's DateiName.
                attachment.FileName = Valrarix.Aktenfinder.Tools.FileHelper.SaveByteArrayToFile(
                    attachment.File, PathHelper.GetDocumentDir(product), dossier.SubDir, Path.GetFileName(attachment.FileName));

                WriteHistorieDataFachanwendung(user, assignDto, dossier, timeNow, connection, transaction, attachment, autoRelHistorie, autoRelGroup);
            }

            transaction.Commit();
        }
        catch (Exception ex)
        {
            transaction.Rollback();

            DI.Resolve<NLog.ILogger>().Error(ex, "Error saving attachment in database.");
            throw;
        }
    }

    /// <summary>
    /// The caller supplies the row's AutoRel. Register-node rows then point at that AutoRel.
    /// </summary>
    private static void WriteHistorieDataFachanwendung(User user, AssignDto assignDto, Dossier dossier, DateTime? timeNow, IRagDbConnection connection, IDbTransaction transaction, EmailAttachmentDto attachment, Guid autoRelHistorie, Guid autoRelGroup, bool isScanMacs = false)
    {
        var command = CreateHistoriePlusCommandAttachment(connection, assignDto, dossier, attachment, user, autoRelHistorie, autoRelGroup, timeNow, isScanMacs);
        connection.ExecuteNonQuery(command, transaction);
        if (dossier.GetSelectedRegisterNodes().Any())
        {
            CreateRegisterNodeEntries(user, dossier, autoRelHistorie, connection, transaction, timeNow);
        }
    }

    /// <summary>
    /// Same as WriteHistorieDataFachanwendung, except that a new AutoRel is made for each call.
    /// This gives one row per dossier per attachment.
    /// </summary>
    private static void WriteHistorieDataScanMacs(User user, AssignDto assignDto, Dossier dossier, DateTime? timeNow, IRagDbConnection connection, IDbTransaction transaction, EmailAttachmentDto attachment, Guid autoRelGroup, bool isScanMacs = false)
    {
        var autoRelHistorie = Guid.NewGuid();
        var command = CreateHistoriePlusCommandAttachment(connection, assignDto, dossier, attachment, user, autoRelHistorie, autoRelGroup, timeNow, isScanMacs);
        connection.ExecuteNonQuery(command, transaction);
        if (dossier.GetSelectedRegisterNodes().Any())
        {
            CreateRegisterNodeEntries(user, dossier, autoRelHistorie, connection, transaction, timeNow);
        }
    }

    /// <summary>
    /// Conversion runs first, before any transaction is open, so a conversion failure leaves no
    /// database work to undo. Extra WinMACS or InsoMACS connections are opened only when a dossier
    /// of that kind is in the list. The ScanMACS transaction commits before the dossier
    /// transactions.
    /// </summary>
    private void SaveAttachmentsToScanMacs(User user, AssignDto assignDto, Dictionary<string, string> oleFileMappings, SeitenDatenLinksInfo seitenDatenLinksInfo)
    {
        var ghostScriptPath = PathHelper.GhostScriptFullPath();
        var fileDirPath = PathHelper.FileDir;
        var inputFilePath = string.Empty;
        var outputFilePath = string.Empty;
        var attachmentData = new List<ScanMacsAttachmentConversionData>();

        // The empty path strings are passed by value. ConvertScanMacsAttachments sets its own
        // copies per attachment, and the locals here stay empty.
        ConvertScanMacsAttachments(assignDto, fileDirPath, inputFilePath, outputFilePath, ghostScriptPath, attachmentData);

        using var dataAccess = DI.Resolve<IRagDataAccess>();
        using var connection = dataAccess.GetNexusDbConnection(RagProduct.ScanMACS, RagDbAliasType.AppDb);
        using var transaction = connection.BeginTransaction();

        var importInfo = new ScanMacsDossierImportInfo
        {
            HasDossier = assignDto.Dossiers.Any(),
        };

        try
        {
            if (importInfo.HasDossier)
            {
                // WinMacsUsr and WinMacsAdr dossiers share a single WinMACS connection and
                // transaction.
                if (assignDto.Dossiers.Any(x => x.Type is DossierType.WinMacsUsr or DossierType.WinMacsAdr))
                {
                    importInfo.WinMacsDossiersConnection =
                        dataAccess.GetNexusDbConnection(RagProduct.WinMACS, RagDbAliasType.AppDb);
                    importInfo.WinMacsDossiersTransaction = importInfo.WinMacsDossiersConnection.BeginTransaction();
                }

                if (assignDto.Dossiers.Any(x => x.Type == DossierType.InsoMacs))
                {
                    importInfo.InsoMacsDossiersConnection =
                        dataAccess.GetNexusDbConnection(RagProduct.InsoMACS, RagDbAliasType.AppDb);
                    importInfo.InsoMacsDossiersTransaction = importInfo.InsoMacsDossiersConnection.BeginTransaction();
                }
            }

            WriteScanMacsAttachments(user, assignDto, attachmentData, seitenDatenLinksInfo, importInfo, oleFileMappings);

            transaction.Commit();
            importInfo.Commit();
        }
        catch (Exception ex)
        {
            transaction.Rollback();
            importInfo.Rollback();

            DI.Resolve<NLog.ILogger>().Error(ex, $"Error saving attachments to ScanMACS");
            throw;
        }
    }

    /// <summary>
    /// Stores converted attachments and writes their history entries.
    /// </summary>
    private void WriteScanMacsAttachments(User user, AssignDto assignDto, List<ScanMacsAttachmentConversionData> attachmentData, SeitenDatenLinksInfo seitenDatenLinksInfo, ScanMacsDossierImportInfo importInfo, Dictionary<string, string> oleFileNames)
    {
        // Only converted attachments are handled in this loop. Password-kept attachments and
        // formats that cannot be converted follow in WriteUnconvertedScanMacsAttachments, stored
        // as OLE only.
        foreach (var attachmentConversionData in attachmentData)
        {
            try
            {
                var documentId = assignDto.Email.Attachments.First(x => x == attachmentConversionData.Attachment)
                    .DocumentId;
                var groupId = assignDto.Email.Attachments.First(x => x == attachmentConversionData.Attachment).GroupId;
                // The OLE mapping is looked up by the original FileName. That lookup must come
                // before the rename to the braced document id below, or the key would not be
                // found.
                _scanMacsHelper.StoreScanMacsDocument(assignDto, user,
                    documentId,
                    attachmentConversionData.Attachment.FileName, oleFileNames[attachmentConversionData.Attachment.FileName], oleOnly: false, seitenDatenLinksInfo);
                _scanMacsHelper.CreateMailboxDbEntries(assignDto, documentId);

                // The rename happens only when there are dossiers, and the braced id is what each
                // dossier row stores as DateiName.
                if (importInfo.HasDossier)
                {
                    attachmentConversionData.Attachment.FileName =
                        $"{{{documentId.ToString().ToUpper()}}}";

                    // Writes one row per WinMACS dossier, each with its own AutoRel and its own
                    // DateTime.Now. The groupId argument is ignored, because the command uses
                    // dossier.GroupId for ScanMACS rows.
                    foreach (var winMacsDossier in assignDto.GetWinMacsDossiers())
                    {
                        WriteHistorieDataScanMacs(user, assignDto, winMacsDossier, DateTime.Now,
                            importInfo.WinMacsDossiersConnection, importInfo.WinMacsDossiersTransaction,
                            attachmentConversionData.Attachment, groupId, true);
                    }

                    foreach (var insoMacsDossier in assignDto.GetInsoMacsDossiers())
                    {
                        WriteHistorieDataScanMacs(user, assignDto, insoMacsDossier, DateTime.Now,
                            importInfo.InsoMacsDossiersConnection, importInfo.InsoMacsDossiersTransaction,
                            attachmentConversionData.Attachment, groupId, true);
                    }
                }
            }
            catch (Exception ex)
            {
                DI.Resolve<NLog.ILogger>().Error(ex);
                throw;
            }
        }

        // Runs after every converted attachment has been stored, inside the same dossier
        // transactions, so a failure here also rolls back the rows already written above.
        WriteUnconvertedScanMacsAttachments(user, assignDto, attachmentData, importInfo, oleFileNames, seitenDatenLinksInfo);
    }

    /// <summary>
    /// Writes unconverted attachments stored as non-TIFF files.
    /// </summary>
    private void WriteUnconvertedScanMacsAttachments(User user, AssignDto assignDto, List<ScanMacsAttachmentConversionData> attachmentData, ScanMacsDossierImportInfo importInfo, Dictionary<string, string> oleFileNames, SeitenDatenLinksInfo seitenDatenLinksInfo)
    {
        // Selects the attachments that have no conversion record. For these, oleOnly is true, and
        // they otherwise get the same rename and dossier rows as converted ones.
        foreach (var attachment in assignDto.Email.Attachments)
        {
            if (!AttachmentIsInConversionData(attachmentData, attachment))
            {
                _scanMacsHelper.StoreScanMacsDocument(assignDto, user,
                    attachment.DocumentId,
                    attachment.FileName, oleFileNames[attachment.FileName], oleOnly: true, seitenDatenLinksInfo);
                _scanMacsHelper.CreateMailboxDbEntries(assignDto, attachment.DocumentId);

                if (importInfo.HasDossier)
                {
                    attachment.FileName = $"{{{attachment.DocumentId.ToString().ToUpper()}}}";
                    foreach (var winMacsDossier in assignDto.GetWinMacsDossiers())
                    {
                        WriteHistorieDataScanMacs(user, assignDto, winMacsDossier, DateTime.Now,
                            importInfo.WinMacsDossiersConnection, importInfo.WinMacsDossiersTransaction,
                            attachment, attachment.GroupId, true);
                    }

                    foreach (var insoMacsDossier in assignDto.GetInsoMacsDossiers())
                    {
                        WriteHistorieDataScanMacs(user, assignDto, insoMacsDossier, DateTime.Now,
                            importInfo.InsoMacsDossiersConnection, importInfo.InsoMacsDossiersTransaction,
                            attachment, attachment.GroupId, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A linear scan with the same == comparison that WriteScanMacsAttachments uses to find
    /// attachments.
    /// </summary>
    private static bool AttachmentIsInConversionData(List<ScanMacsAttachmentConversionData> attachmentData,
        EmailAttachmentDto attachment)
    {
        foreach (var conversionData in attachmentData)
        {
            if (conversionData.Attachment == attachment)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Each attachment gets its own "in" and "out" directories under FileDir\&lt;DocumentId&gt;.
    /// When FileDir is empty, the paths keep their previous values, which start as the caller's
    /// empty strings.
    /// </summary>
    private static void ConvertScanMacsAttachments(AssignDto assignDto, string fileDirPath, string inputFilePath, string outputFilePath, string pathToGhostScript, List<ScanMacsAttachmentConversionData> attachmentData)
    {
        foreach (var attachment in assignDto.Email.Attachments)
        {
            // Documents to keep password protection will not be converted.
            if (attachment.UserChoseToKeepPasswordProtection) continue;

            try
            {
                if (!fileDirPath.IsNullOrEmpty())
                {
                    var basePath = Path.Combine(fileDirPath, attachment.DocumentId.ToString());
                    inputFilePath = Path.Combine(basePath, "in");
                    outputFilePath = Path.Combine(basePath, "out");
                    Directory.CreateDirectory(inputFilePath);
                    Directory.CreateDirectory(outputFilePath);
                }
                // Only attachments reported as converted are recorded. Any exception is logged and
                // rethrown, which stops the whole attachment import before a transaction is
                // opened.
                var isConverted = ConvertScanMacsAttachment(attachment, inputFilePath, outputFilePath, pathToGhostScript);
                if (isConverted)
                {
                    attachmentData.Add(new ScanMacsAttachmentConversionData { Attachment = attachment });
                }
            }
            catch (Exception ex)
            {
                DI.Resolve<NLog.ILogger>().Error(ex, "Error converting ScanMACS data.");
                throw;
            }
        }
    }

    /// <summary>
    /// Saves the bytes under the attachment's bare file name in the input directory. It then writes
    /// TIFF output into the output directory according to FileType, and returns whether TIFF pages
    /// were produced.
    /// </summary>
    private static bool ConvertScanMacsAttachment(EmailAttachmentDto attachment, string inputFilePath, string outputFilePath, string pathToGhostScript)
    {
        bool isFileConvertedToTiff;
        var attachmentFileData = attachment.File;

        // With returnSavedPath false, the result is treated as a name and is combined with
        // inputFilePath on the next lines.
        var savedInputFileName =
            Valrarix.Aktenfinder.Tools.FileHelper.SaveByteArrayToFile(attachmentFileData,
                Path.Combine(inputFilePath, Path.GetFileName(attachment.FileName)), returnSavedPath: false);
        // The TIFF name keeps the saved base name, so "scan.jpg" becomes "scan.tif" in the output
        // directory.
        var tiffFileName = Path.ChangeExtension(savedInputFileName, ".tif");
        var fullInputFileName = Path.Combine(inputFilePath, savedInputFileName);

        var wrapper = new RagGhostScriptWrapper(pathToGhostScript);

        switch (attachment.FileType)
        {
            case AttachmentFileType.Bmp:
            case AttachmentFileType.Gif:
            case AttachmentFileType.Jpg:
            case AttachmentFileType.Png:
                RagTiffEncoder.ConvertImageToTiff(fullInputFileName, Path.Combine(outputFilePath, tiffFileName));
                isFileConvertedToTiff = true;
                break;
            case AttachmentFileType.Tiff:
                // A multi-page TIFF is split into one file per page in the output directory,
                // rather than copied.
                ScanMacsHelper.SplitMultipageTiffFileToDirectory(fullInputFileName, outputFilePath);
                isFileConvertedToTiff = true;
                break;
            case AttachmentFileType.Doc:
            case AttachmentFileType.Docx:
            case AttachmentFileType.Rtf:
            case AttachmentFileType.Pdf:
            case AttachmentFileType.Txt:
                // Pre-rendered pages take priority. Otherwise, the file in the input directory is
                // passed to the GhostScript wrapper's ConvertPdfToTiff, with DisplayName as the
                // name argument.
                if (attachment.TifFiles != null)
                {
                    SaveTifSinglePages(fullInputFileName, outputFilePath, attachment.TifFiles);
                }
                else
                {
                    wrapper.ConvertPdfToTiff(fullInputFileName, attachment.DisplayName, outputFilePath, null, null);
                }
                isFileConvertedToTiff = true;
                break;
            default:
                // All other formats cannot be converted to TIFF.
                isFileConvertedToTiff = false;
                break;
        }
        return isFileConvertedToTiff;
    }

    /// <summary>
    /// Writes each byte array as its own page file, numbered from 1. For example,
    /// "C:\w\g\in\report.pdf" with three pages gives report_Tif1.tif to report_Tif3.tif in the
    /// output directory. Existing files with those names are replaced, and an empty list writes
    /// nothing.
    /// </summary>
    private static void SaveTifSinglePages(string inputFileFullPath, string outputFilePath, List<byte[]> tifFiles)
    {
        var baseFileName = Path.GetFileNameWithoutExtension(inputFileFullPath);
        for (int i = 0; i < tifFiles.Count; i++)
        {
            var fileName = Path.Combine(outputFilePath, baseFileName) + $"_Tif{i + 1}.tif";
            if (File.Exists(fileName))
                File.Delete(fileName);
            File.WriteAllBytes(fileName, tifFiles[i]);
        }
    }

    /// <summary>
    /// Builds the HistoriePlus insert for an email row. LastChangeDate and LastChangeUser reuse the
    /// :CreateDate and :CreateUser parameters, so a new row shows the same creation and change
    /// values. GroupID is always Guid.Empty for email rows, and DateiName is whatever
    /// EmailMsgFileName holds at call time.
    /// </summary>
    private static IDbCommand CreateHistoriePlusCommandEmail(IRagDbConnection connection,
        AssignDto assignDto, Dossier dossier, User user, Guid autoRelHistoriePlus, RagHistoryType historyType,
        DateTime? timeNow = null)
    {
        timeNow ??= DateTime.Now;
        var requestParams = new RagRequestParam[]
        {
            new("AutoRel", DbType.Guid, autoRelHistoriePlus),
            new("CreateDate", DbType.DateTime, timeNow.Value),
            new("CreateUser", DbType.String, user.Username),
            new("MasterArt", DbType.Int32, dossier.MasterArt),
            new("MasterLink", DbType.Guid, dossier.Id),
            new("Datum", DbType.DateTime, assignDto.Email.DateImport),
            new("Ereignis", DbType.String, assignDto.Email.Event),
            new("Ersteller", DbType.String, user.Username),
            new("DateiType", DbType.Int32, (int)historyType),
            new("DateiName", DbType.String, assignDto.Email.EmailMsgFileName),
            new("DateiDeleted", DbType.Boolean, false),
            new("SubDir", DbType.String, dossier.SubDir),
            new("Empfaenger", DbType.String, assignDto.Email.Recipient),
            new("InHistorie", DbType.Boolean, true),
            new("GroupID", DbType.Guid, Guid.Empty),
            new("CategoryID", DbType.Guid, dossier.DocumentCategory.Id),
        };

        var command =
            connection.CreateParametrizedCommand(
                @"INSERT INTO HistoriePlus (AutoRel, CreateDate, LastChangeDate, CreateUser, LastChangeUser, MasterArt, MasterLink, Datum, Ereignis, Ersteller, DateiType, DateiName, DateiDeleted, SubDir, Empfaenger, InHistorie, GroupID, CategoryID)
                  VALUES (:AutoRel, :CreateDate, :CreateDate, :CreateUser, :CreateUser, :MasterArt, :MasterLink, :Datum, :Ereignis, :Ersteller, :DateiType, :DateiName, :DateiDeleted, :SubDir, :Empfaenger, :InHistorie, :GroupID, :CategoryID)",
                requestParams);

        return command;
    }


    /// <summary>
    /// Builds the same insert for an attachment row.
    /// </summary>
    private static IDbCommand CreateHistoriePlusCommandAttachment(IRagDbConnection connection,
        AssignDto assignDto, Dossier dossier, EmailAttachmentDto attachment, User user, Guid historiePlusAutoRel, Guid autoRelGroup, DateTime? timeNow = null, bool isScanMacs = false)
    {
        timeNow ??= DateTime.Now;
        // ScanMACS rows always get RagHistoryType.ScanMACS. Other rows get a type mapped from the
        // file type.
        var historyType = isScanMacs ? RagHistoryType.ScanMACS : GetHistoryTypeForFileType(attachment.FileType, attachment);
        // If the email is imported, GroupID points at the email's row. In the ScanMACS path that
        // is dossier.GroupId, which was used as the email row's AutoRel. Otherwise it is
        // autoRelGroup, the email row's AutoRel from ImportMailToDossier. If the email is not
        // imported, GroupID is Guid.Empty.
        var groupId = assignDto.Email.ImportEmail ? (isScanMacs ? dossier.GroupId : autoRelGroup) : Guid.Empty;
        var requestParams = new RagRequestParam[]
        {
            new("AutoRel", DbType.Guid, historiePlusAutoRel),
            new("CreateDate", DbType.DateTime, timeNow.Value),
            new("CreateUser", DbType.String, user.Username),
            new("MasterArt", DbType.Int32, dossier.MasterArt),
            new("MasterLink", DbType.Guid, dossier.Id),
            new("Datum", DbType.DateTime, assignDto.Email.DateImport),
            new("Ereignis", DbType.String, attachment.DisplayName),
            new("Ersteller", DbType.String, user.Username),
            new("DateiType", DbType.Int32, historyType),
            new("DateiName", DbType.String, attachment.FileName),
            new("DateiDeleted", DbType.Boolean, false),
            new("SubDir", DbType.String, dossier.SubDir),
            new("Empfaenger", DbType.String, assignDto.Email.Recipient),
            new("InHistorie", DbType.Boolean, true),
            new("GroupID", DbType.Guid, groupId),
            new("CategoryID", DbType.Guid, dossier.DocumentCategory.Id)
        };

        var command =
            connection.CreateParametrizedCommand(
                @"INSERT INTO HistoriePlus (AutoRel, CreateDate, LastChangeDate, CreateUser, LastChangeUser, MasterArt, MasterLink, Datum, Ereignis, Ersteller, DateiType, DateiName, DateiDeleted, SubDir, Empfaenger, InHistorie, GroupID, CategoryID)
                  VALUES (:AutoRel, :CreateDate, :CreateDate, :CreateUser, :CreateUser, :MasterArt, :MasterLink, :Datum, :Ereignis, :Ersteller, :DateiType, :DateiName, :DateiDeleted, :SubDir, :Empfaenger, :InHistorie, :GroupID, :CategoryID)",
                requestParams);

        return command;
    }


    /// <summary>
    /// Maps an attachment's file type to a history type, with Fremddaten as the fallback. Only Xml
    /// looks at the file contents. With no attachment passed, the check inside IsXInvoice throws,
    /// is logged, and the result is Fremddaten.
    /// </summary>
    public static RagHistoryType GetHistoryTypeForFileType(AttachmentFileType attachmentFileType,
        EmailAttachmentDto attachment = null)
    {
        switch (attachmentFileType)
        {
            case AttachmentFileType.Doc:
            case AttachmentFileType.Docx:
                return RagHistoryType.DocWord;
            case AttachmentFileType.Pdf:
                return RagHistoryType.Pdf;
            case AttachmentFileType.Msg:
                return RagHistoryType.EmailFromAfaInfo;
            case AttachmentFileType.Rtf:
                return RagHistoryType.Rtf;
            case AttachmentFileType.Xml:
                if (IsXInvoice(attachment))
                    return RagHistoryType.XInvoice;
                else
                    return RagHistoryType.Fremddaten;
            default:
                return RagHistoryType.Fremddaten;
        }
    }

    /// <summary>
    /// Initializes the XInvoice library on every call, and runs the invoice check only when the
    /// detector reports XML. Any exception is logged and yields false, so a failed check never
    /// stops an import.
    /// </summary>
    private static bool IsXInvoice(EmailAttachmentDto? attachment)
    {
        try
        {
            var exports = OBVATO.Common.XInvoice.Transformation.Implementation.Start.XInvoiceInitializer.Initialize();
            var detector = exports.Detector;
            var isXml = detector.IsXml(attachment.File);
            var check = isXml
                ? detector.CheckXInvoice(attachment.File)
                : new OBVATO.Common.XInvoice.Transformation.CheckResult();
            return isXml && check.IsXInvoice;
        }
        catch (Exception e)
        {
            DI.Resolve<NLog.ILogger>().Error(e, $"XInvoice check failed.");
        }

        return false;
    }

    /// <summary>
    /// Inserts one HistorieBaumCrossPtr row per selected register node, each with its own AutoRel
    /// and all with the same timestamp. MasterLink points at the history row, and MasterMasterArt
    /// and MasterMasterLink point at the dossier.
    /// </summary>
    private static void CreateRegisterNodeEntries(User user, Dossier dossier, Guid autoRelHistorie, IRagDbConnection connection, IDbTransaction transaction, DateTime? timeNow = null)
    {
        timeNow ??= DateTime.Now;
        foreach (var selection in dossier.GetSelectedRegisterNodes())
        {
            var requestParams = new RagRequestParam[]
            {
                new("AutoRel", DbType.Guid, Guid.NewGuid()),
                new("CreateDate", DbType.DateTime, timeNow.Value),
                new("CreateUser", DbType.String, user.Username),
                new("NodeLink", DbType.Guid, selection.Id),
                new("MasterLink", DbType.Guid, autoRelHistorie),
                new("MasterMasterArt", DbType.Int32, dossier.MasterArt),
                new("MasterMasterLink", DbType.Guid, dossier.Id),
            };

            var command =
                connection.CreateParametrizedCommand(
                    @"INSERT INTO HistorieBaumCrossPtr (AutoRel, CreateDate, CreateUser, NodeLink, MasterLink, MasterMasterArt, MasterMasterLink)
                        VALUES (:AutoRel, :CreateDate, :CreateUser, :NodeLink, :MasterLink, :MasterMasterArt, :MasterMasterLink)",
                    requestParams);

            connection
                .ExecuteNonQuery(command, transaction);
        }
    }

    public static string GetSubDirForRefNumber(Dossier dossier)
    {
        try
        {
            var refNum = dossier.ReferenceNumber;
            // Takes the first two characters as the parent folder. A reference number shorter than
            // two characters throws, and the catch below logs it and rethrows. For example,
            // "AB-12/3" gives "AB" and "AB_12_3", so the result is "AB\AB_12_3" (the form the
            // RacSys programs and FileHelper read, on every system).
            var parentFolder = refNum[..2];
            // The parent folder is cleaned separately, because the first two characters can
            // themselves hold special characters; "A/1" gives the parent "A_".
            parentFolder = SpecialCharsSubDir.Aggregate(parentFolder, (current, c) => current.Replace(c, '_'));
            refNum = SpecialCharsSubDir.Aggregate(refNum, (current, c) => current.Replace(c, '_'));

            var path = parentFolder + "\\" + refNum;
            // Only WinMacsUsr dossiers get a trailing separator, for example "AB\AB_12_3\".
            if (dossier.Type == DossierType.WinMacsUsr)
            {
                path += "\\";
            }

            return path;
        }
        catch (Exception ex)
        {
            DI.Resolve<NLog.ILogger>().Error(ex, $"Error getting sub dir for reference number '{dossier.ReferenceNumber}'.");
            throw;
        }
    }

    /// <summary>
    /// Each instance marks one attachment that was converted to TIFF. Being in the list is what
    /// separates converted attachments from OLE-only ones.
    /// </summary>
    private struct ScanMacsAttachmentConversionData
    {
        public EmailAttachmentDto Attachment;
    }
}
