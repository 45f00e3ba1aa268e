namespace Valrarix.Api.Aktenfinder.Helpers;

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Components.DataAccess;
using Components.DataAccess.Interfaces;
using Components.DependencyInjection;
using Components.GlobalTypes;
using DataTransfer.Enums;
using DataTransfer.Models;
using DataTransfer.Models.DTOs;
using global::Valrarix.Aktenfinder.Tools;
using global::Valrarix.Aktenfinder.Tools.Models;
using GlobalConstants;
using Interfaces;
using NLog;
using Types;
using Util;

/// <summary>
/// Contains helper methods related to ScanMacs
/// </summary>
public class ScanMacsHelper
{
    /// <summary>
    /// Shared by every instance, so concurrent requests never write to the OLE directory at the
    /// same time, whichever helper object they use.
    /// </summary>
    private static readonly object FilesLock = new();

    /// <summary>
    /// Selects which database alias every connection opened by this instance uses, except the
    /// notary lookup under unit tests.
    /// </summary>
    private readonly RagDbAliasType _ragDbAliasType;

    /// <summary>
    /// Parameterless Constructor needed for ninject resolution process
    /// </summary>
    public ScanMacsHelper()
    {
        _ragDbAliasType = RagDbAliasType.AppDb;
    }
    
    /// <summary>
    /// Parameterized constructor for testing purposes
    /// </summary>
    /// <param name="context"></param>
    internal ScanMacsHelper(RagDbAliasType context)
    {
        _ragDbAliasType = context;
    }

    /// <summary>
    /// Saves the ole files associated with the given <see cref="AssignDto"/> to the ole directory.
    /// The file paths are stored in the given <see cref="Dictionary{TKey,TValue}"/>.
    /// </summary>
    /// <param name="assignDto">Contains the data about the email.</param>
    /// <param name="oleFileMappings">The <see cref="Dictionary{TKey,TValue}"/> containing the file names as keys and the file path as value.</param>
    public void SaveFilesToOleDir(AssignDto assignDto, Dictionary<string, string> oleFileMappings)
    {
        // The whole batch of one e-mail is written under the lock, so two requests cannot
        // interleave their saves or both pick the same target path.
        lock (FilesLock)
        {
            try
            {
                string emailOlePath;

                if (assignDto.Email.ImportEmail)
                {
                    emailOlePath = SaveFileToOleDir(assignDto.Email.EmailMsgFile, GetOleFilePath(assignDto.Email.EmailMsgFileName));
                    // TryAdd keeps the first mapping when names repeat: a second attachment with
                    // the same file name is still saved, but its path is not recorded.
                    oleFileMappings.TryAdd(assignDto.Email.EmailMsgFileName, emailOlePath);
                }

                foreach (var attachment in assignDto.Email.Attachments)
                {
                    emailOlePath = SaveFileToOleDir(attachment.File, GetOleFilePath(attachment.FileName));
                    oleFileMappings.TryAdd(attachment.FileName, emailOlePath);
                }
            }
            catch (Exception ex)
            {
                DI.Resolve<ILogger>().Error(ex, "Error saving files to OLE directory.");
                // Rethrown after logging; files already saved before the failure stay on disk and
                // stay in the dictionary.
                throw;
            }
        }
    }
    
    /// <summary>
    /// Creates the winmacs mailbox entries for the given <see cref="AssignDto"/>.
    /// </summary>
    /// <param name="assignDto">Contains the data about the email.</param>
    /// <param name="documentAutoRel">Guid identifying the archived document.</param>
    /// <param name="timeNow">Optional DateTime parameter for unit tests.</param>
    /// <returns></returns>
    public bool CreateMailboxDbEntries(AssignDto assignDto, Guid documentAutoRel, DateTime? timeNow = null)
    {
        // No mailboxes means nothing to write, which counts as success and opens no connection.
        if (!assignDto.Mailboxes.Any())
        {
            return true;
        }

        try
        {
            using IRagDataAccess ragDac = DI.Resolve<IRagDataAccess>();
            using IRagDbConnection connection = ragDac.GetNexusDbConnection(RagProduct.ImportExport, _ragDbAliasType);
            using IDbTransaction transaction = connection.BeginTransaction();

            try
            {
                foreach (var mailbox in assignDto.Mailboxes)
                {
                    // All mailboxes share one transaction, so either every inbox entry is
                    // committed or none is.
                    var command = GetMailboxCommand(connection, mailbox, documentAutoRel, timeNow);
                    connection.ExecuteNonQuery(command, transaction);
                }

                transaction.Commit();
            }
            catch(Exception ex)
            {
                transaction.Rollback();
                DI.Resolve<ILogger>().Error(ex, "Error creating mailbox database entries.");
                // The rethrow reaches the outer catch, which logs the same error a second time and
                // turns it into a false result.
                throw;
            }
        }
        catch (Exception ex)
        {
            DI.Resolve<ILogger>().Error(ex, "Error creating mailbox database entries.");
            // Failures, including failing to open the connection, are reported through the return
            // value and never thrown to the caller.
            return false;
        }

        return true;
    }

    /// <summary>
    /// Gets the database command for inserting entries into the posteingang table
    /// </summary>
    /// <param name="connection">The active <see cref="IRagDbConnection"/>.</param>
    /// <param name="mailboxName">The name of the mailbox to make entries for.</param>
    /// <param name="documentAutoRel">Guid identifying the archived document.</param>
    /// <param name="timeNow">Optional DateTime parameter for unit tests.</param>
    /// <returns></returns>
    private static IDbCommand GetMailboxCommand(IRagDbConnection connection, string mailboxName, Guid documentAutoRel, DateTime? timeNow = null)
    {
        // Each command reads the clock on its own when no time is passed, so entries in one batch
        // can differ by a few milliseconds.
        timeNow ??= DateTime.Now;

        // This mailbox name is stored as an empty user name rather than as itself.
        if (mailboxName == "Allgemeiner Posteingang") mailboxName = string.Empty;

        RagRequestParam[] parameters = 
        [
            new RagRequestParam("AutoRel", DbType.Guid, Guid.NewGuid()),
            new RagRequestParam("DokumentLink", DbType.Guid, documentAutoRel),
            new RagRequestParam("Eingangsdatum", DbType.DateTime, timeNow.Value),
            new RagRequestParam("Benutzer", DbType.String, mailboxName),
            new RagRequestParam("Gelesen", DbType.Int32, 0),
            new RagRequestParam("Erledigt", DbType.Int32, 0),
            new RagRequestParam("Markiert", DbType.Boolean, false)
        ];

        var command = connection.CreateParametrizedCommand(
            "INSERT INTO Posteingang (AutoRel, DokumentLink, Eingangsdatum, Benutzer, Gelesen, Erledigt, Markiert)" +
            @"
                  VALUES (:AutoRel, :DokumentLink, :Eingangsdatum, :Benutzer, :Gelesen, :Erledigt, :Markiert);",
            parameters);

        return command;
    }
    
    
    /// <summary>
    /// Splits a multipage Tiff file into multiple Tiff files.
    /// </summary>
    /// <param name="tiffFile">The path to the multipage Tiff file.</param>
    /// <param name="targetDirectory">The path to the directory to save the new Tiff files in.</param>
    /// <returns><see langword="true" /> if operation is successful, otherwise <see langword="false" />.</returns>
    public static bool SplitMultipageTiffFileToDirectory(string tiffFile, string targetDirectory)
    {
        // Missing paths and a missing source file give false without logging; only failures during
        // the split are logged and thrown.
        if (string.IsNullOrWhiteSpace(tiffFile)
            || string.IsNullOrWhiteSpace(targetDirectory))
        {
            return false;
        }

        if (!File.Exists(tiffFile))
        {
            return false;
        }

        try
        {
            Directory.CreateDirectory(targetDirectory);
            TiffHelper.SplitMultipageTiffToDirectory(tiffFile, targetDirectory);

            // True whenever the target directory holds any file at all, including files that were
            // there before this call.
            return Directory.GetFiles(targetDirectory).Any();
        }
        catch (Exception ex)
        {
            DI.Resolve<ILogger>().Error(ex);
            throw;
        }
    }

    /// <summary>
    /// Writes the given ScanMACS email data to the winMACS.rty database and the OLE directory.
    /// </summary>
    /// <param name="assignDto">Contains the data about the email.</param>
    /// <param name="user">The user in winMACS that is archiving the email.</param>
    /// <param name="documentAutoRel">Guid identifying the archived document.</param>
    /// <param name="oleFileName">The name of the native file.</param>
    /// <param name="oleFilePath">The path to the native file.</param>
    /// <param name="oleOnly">Whether there are page images or only an ole file.</param>
    /// <param name="seitenDatenLinksInfo">Information for the entry in the Seitendaten links table.</param>
    public void StoreScanMacsDocument(AssignDto assignDto, User user, Guid documentAutoRel, string oleFileName, string oleFilePath, bool oleOnly, SeitenDatenLinksInfo seitenDatenLinksInfo)
    {
        // Split pages are read from the folder FileDir/documentAutoRel/out, and the whole
        // FileDir/documentAutoRel folder is deleted afterwards.
        string keyDirectory = PathHelper.FileDir;

        using (IRagDataAccess ragDac = DI.Resolve<IRagDataAccess>())
        using (IRagDbConnection connection = ragDac.GetNexusDbConnection(RagProduct.ImportExport, _ragDbAliasType))
        {
            string[] fileNames = Array.Empty<string>();
            Dictionary<string, byte[]> fileData = new();
            int currentPage = 0;

            if (!oleOnly)
            {
                string tempDir = Path.Combine(keyDirectory, documentAutoRel.ToString(), "out");
                // The tif? pattern picks up both .tif and .tiff. Pages are ordered by creation
                // time, with the name breaking ties, and that order becomes the page numbering.
                fileNames = new DirectoryInfo(tempDir).GetFiles("*.tif?").OrderBy(f => f.CreationTime).ThenBy(f => f.Name).Select(f => f.FullName).ToArray();
                // All page images are read into memory before the transaction starts, so a missing
                // or unreadable file fails before any row is written.
                fileData = fileNames.ToDictionary(file => file, ImageToByteArray);
            }

            // Start transaction
            using IDbTransaction transaction = connection.BeginTransaction();

            try
            {
                // Write meta data
                IDbCommand command = CreateScanMacsDocumentMetaData(connection, assignDto, user, documentAutoRel, oleFileName);
                // The document row is written first because every later row links to
                // documentAutoRel.
                connection.ExecuteNonQuery(command, transaction);

                // Write dossier data
                if (assignDto.Dossiers.Any())
                {
                    foreach (Dossier dossier in assignDto.Dossiers)
                    {
                        command = CreateScanMacsDocumentDossier(connection, dossier, user, documentAutoRel);
                        connection.ExecuteNonQuery(command, transaction);
                    }
                }

                // Write page data
                if (!oleOnly)
                {
                    foreach (var filePath in fileNames)
                    {
                        // Page numbers start at 1. For example, with three images the pages are 1
                        // to 3 and the OLE page is 4.
                        currentPage++;
                        // The same GUID is the SeitenInfo key, the SeitenDaten link and the
                        // SeitenDatenLinks PID for this page.
                        Guid pageGuid = Guid.NewGuid();
                        command = CreateScanMacsPageMetaData(connection, assignDto, user, pageGuid, documentAutoRel, currentPage, ScanMacsPageType.CrystalReportPage);
                        connection.ExecuteNonQuery(command, transaction);

                        command = CreateScanMacsPage(connection, pageGuid, fileData[filePath]);
                        connection.ExecuteNonQuery(command, transaction);

                        if (seitenDatenLinksInfo.MustCreateEntries)
                        {
                            command = GetSeitenDatenLinksCommand(connection, pageGuid, seitenDatenLinksInfo.Pid);
                            connection.ExecuteNonQuery(command, transaction);
                        }
                    }
                }

                // Write ole data page
                command = CreateScanMacsPageMetaData(connection, assignDto, user, Guid.NewGuid(), documentAutoRel, ++currentPage, ScanMacsPageType.OleFile, oleFilePath);
                connection.ExecuteNonQuery(command, transaction);

                transaction.Commit();
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                DI.Resolve<ILogger>().Error(ex, "Error writing ScanMACS data.");
                throw;
            }
            finally
            {
                // delete temporary files
                string tempDir = Path.Combine(keyDirectory, documentAutoRel.ToString());

                if (Directory.Exists(tempDir))
                {
                    Directory.Delete(tempDir, recursive: true);
                }
            }
        }
    }
    
    /// <summary>
    /// Converts the given binary data in an image to a byte array.
    /// </summary>
    /// <param name="imagePath">The image that needs to be converted to a byte array.</param>
    /// <returns>A byte array representing the given image.</returns>
    private static byte[] ImageToByteArray(string imagePath)
    {
        return File.ReadAllBytes(imagePath);
    }

    /// <summary>
    /// Gets the path to the native file.
    /// </summary>
    /// <param name="fileName">The name of the file.</param>
    /// <returns>The path to the native file.</returns>
    private static string GetOleFilePath(string fileName)
    {
        string oleDir = PathHelper.GetOleDir();
        string fullFilePath = Path.Combine(oleDir, fileName);

        // the native file has to stay inside the OLE directory
        string baseDir = Path.TrimEndingDirectorySeparator(Path.GetFullPath(string.IsNullOrEmpty(oleDir) ? "." : oleDir)) + Path.DirectorySeparatorChar;
        string resolvedPath = Path.GetFullPath(string.IsNullOrEmpty(fullFilePath) ? "." : fullFilePath);

        // The comparison ignores case, matching case-insensitive Windows paths.
        if (!resolvedPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException("The file name does not denote a file inside the OLE directory.", nameof(fileName));
        }

        // folder path + native file name shouldn't exceed max path length of 240 for MACS
        return StringHelper.TrimFilePathToLength(fullFilePath, 240);
    }

    /// <summary>
    /// Saves the given byte array as a file to the OLE directory.
    /// </summary>
    /// <param name="file">The file to write.</param>
    /// <param name="filePath">The path to the file.</param>
    /// <returns>The path to the written file.</returns>
    private static string SaveFileToOleDir(byte[] file, string filePath)
    {
        return FileHelper.SaveByteArrayToFile(file, filePath, true);
    }
    
    /// <summary>
    /// Creates the IDbCommand for a single page in the SeitenDaten table.
    /// </summary>
    /// <param name="connection">The active <see cref="IRagDbConnection"/>.</param>
    /// <param name="autoRel">The AutoRel guid of the page in the SeitenInfo table.</param>
    /// <param name="pageBlob">The image as a byte array.</param>
    /// <returns>The database command to create the entry in the SeitenDaten table.</returns>
    private static IDbCommand CreateScanMacsPage(IRagDbConnection connection, Guid autoRel, byte[] pageBlob)
    {
        RagRequestParam[] parameters = 
        [
            new RagRequestParam("SeitenInfoLink", DbType.Guid, autoRel),
            new RagRequestParam("Bilddaten", DbType.Binary, pageBlob)
        ];

        var command = connection.CreateParametrizedCommand(
            "INSERT INTO SeitenDaten (SeitenInfoLink, Bilddaten)" +
            @"
                  VALUES (:SeitenInfoLink, :Bilddaten)",
            parameters);

        return command;
    }

    /// <summary>
    /// Creates the IDbCommand for a single page in the SeitenDatenLinksTable, a table, written by our winmacs Inhouse extension.
    /// </summary>
    /// <param name="connection">The active <see cref="IRagDbConnection"/>.</param>
    /// <param name="pageAutoRel">The AutoRel guid of the page in the SeitenInfo table.</param>
    /// <param name="tableInfoPid">The PID of the current SeitenDatenLinksTable.</param>
    /// <returns>The database command to create the entry in the SeitenDatenLinks table.</returns>
    private static IDbCommand GetSeitenDatenLinksCommand(IRagDbConnection connection, Guid pageAutoRel, Guid tableInfoPid)
    {
        RagRequestParam[] parameters =
        [
            new RagRequestParam("PID", DbType.Guid, pageAutoRel),
            new RagRequestParam("TableInfoPID", DbType.Guid, tableInfoPid),
        ];

        var command = connection.CreateParametrizedCommand(
            @"INSERT INTO SeitenDatenLinks (PID, TableInfoPID)
                  VALUES (:PID, :TableInfoPID)",
            parameters);

        return command;
    }

    /// <summary>
    /// Creates the IDbCommand for the meta data of a single page in the SeitenInfo table to be archived.
    /// </summary>
    /// <param name="connection">The active <see cref="IRagDbConnection"/>.</param>
    /// <param name="assignDto">Contains details about the document to be archived.</param>
    /// <param name="user">Contains details about the archiving user in winmacs.</param>
    /// <param name="pageAutoRel">The <see cref="Guid"/> identifying the current page.</param>
    /// <param name="documentAutoRel">The <see cref="Guid"/> identifying the document that the page belongs to.</param>
    /// <param name="currentPage">The page number.</param>
    /// <param name="pageType">The type of page being archived.</param>
    /// <param name="oleFilePath">The path to the ole file.</param>
    /// <returns>The database command to create the entry in the SeitenInfo table.</returns>
    private static IDbCommand CreateScanMacsPageMetaData(IRagDbConnection connection, AssignDto assignDto, User user, Guid pageAutoRel, Guid documentAutoRel, int currentPage, ScanMacsPageType pageType, string oleFilePath = "")
    {
        RagRequestParam[] parameters =
        [
            new RagRequestParam("AutoRel", DbType.Guid, pageAutoRel),
            new RagRequestParam("DokumentLink", DbType.Guid, documentAutoRel),
            new RagRequestParam("Seitenzahl", DbType.Int32, currentPage),
            new RagRequestParam("ScanDatum", DbType.Date, assignDto.Email.DateImport),
            new RagRequestParam("Drehstatus", DbType.Int32, 0),
            new RagRequestParam("SeitenTyp", DbType.Int32, pageType),
            new RagRequestParam("Memo", DbType.String, oleFilePath == "" ? null : oleFilePath),
            new RagRequestParam("ArchivNr", DbType.Guid, null),
            new RagRequestParam("Optionen", DbType.Int32, null),
            new RagRequestParam("BildGrosse", DbType.Int32, null),
            new RagRequestParam("GepacktGrosse", DbType.Int32, null),
            new RagRequestParam("NoOCR", DbType.Boolean, false),
            new RagRequestParam("IsOCRProcessed", DbType.Boolean, false),
            new RagRequestParam("IsOCRModified", DbType.Boolean, false),
            new RagRequestParam("OCRError", DbType.Int32, null),
            new RagRequestParam("IndexTransactionID", DbType.Int32, null),
            new RagRequestParam("LastChangeDate", DbType.DateTime, DateTime.Now),
            new RagRequestParam("LastChangeUser", DbType.String, user.Username)
        ];

        var command = connection.CreateParametrizedCommand(
                                                           @"INSERT INTO SeitenInfo (AutoRel, DokumentLink, Seitenzahl, ScanDatum, Drehstatus, SeitenTyp, Memo, ArchivNr, Optionen, BildGrosse, GepacktGrosse, NoOCR, IsOCRProcessed, IsOCRModified, OCRError, IndexTransactionID, LastChangeDate, LastChangeUser)
                  VALUES (:AutoRel, :DokumentLink, :Seitenzahl, :ScanDatum, :Drehstatus, :SeitenTyp, :Memo, :ArchivNr, :Optionen, :BildGrosse, :GepacktGrosse, :NoOCR, :IsOCRProcessed, :IsOCRModified, :OCRError, :IndexTransactionID, :LastChangeDate, :LastChangeUser)",
                                                           parameters);

        return command;
    }

    /// <summary>
    /// Creates the IDbCommand for the meta data of a single email to be archived.
    /// </summary>
    /// <param name="connection">The active <see cref="IRagDbConnection"/>.</param>
    /// <param name="assignDto">Contains details about the document to be archived.</param>
    /// <param name="user">Contains details about the archiving user in winmacs.</param>
    /// <param name="documentAutoRel">The <see cref="Guid"/> identifying the document.</param>
    /// <param name="oleFileName">The ole file name.</param>
    /// <returns>The database command to create the entry in the Dokumente table.</returns>
    private static IDbCommand CreateScanMacsDocumentMetaData(IRagDbConnection connection, AssignDto assignDto, User user, Guid documentAutoRel, string oleFileName)
    {
        if (string.IsNullOrWhiteSpace(oleFileName))
        {
            throw new ArgumentNullException(nameof(oleFileName));
        }

        // The search term is the file name without its extension, cut to 255 characters.
        var archivName = StringHelper.TrimStringToLength(Path.GetFileNameWithoutExtension(oleFileName), 255, true);

        RagRequestParam[] parameters =
        [
            new RagRequestParam("AutoRel", DbType.Guid, documentAutoRel),
            new RagRequestParam("Suchbegriff", DbType.String, archivName),
            new RagRequestParam("Datum", DbType.DateTime, assignDto.Email.DateReceived),
            new RagRequestParam("CreateDate", DbType.DateTime, DateTime.Now),
            new RagRequestParam("LoschStatus", DbType.Int32, 0),
            new RagRequestParam("LoschDatum", DbType.Date, null),
            new RagRequestParam("ArchivName", DbType.String, null),
            new RagRequestParam("Oberbegriff", DbType.Guid, null),
            new RagRequestParam("Memo", DbType.Binary, null),
            new RagRequestParam("ArchivIntNr", DbType.Int32, null),
            new RagRequestParam("Aufbewahrt", DbType.String, null),
            new RagRequestParam("Passwort", DbType.String, null),
            new RagRequestParam("LastChangeUser", DbType.String, user.Username),
            new RagRequestParam("LastChangeDate", DbType.DateTime, DateTime.Now),
            new RagRequestParam("StandortID", DbType.Guid, null),
            new RagRequestParam("Geloscht", DbType.Int32, null),
            new RagRequestParam("Optionen", DbType.Int32, null),
            new RagRequestParam("DokumentArt", DbType.Int32, GetDokumentArtValueForMail(assignDto.Email))
        ];

        var command = connection.CreateParametrizedCommand(
                                                           @"INSERT INTO Dokumente (AutoRel, Suchbegriff, Datum, CreateDate, LoschStatus, LoschDatum, ArchivName, Oberbegriff, Memo, ArchivIntNr, Aufbewahrt, Passwort, LastChangeUser, LastChangeDate, StandortID, Geloscht, Optionen, DokumentArt)
                  VALUES (:AutoRel, :Suchbegriff, :Datum, :CreateDate, :LoschStatus, :LoschDatum, :ArchivName, :Oberbegriff, :Memo, :ArchivIntNr, :Aufbewahrt, :Passwort, :LastChangeUser, :LastChangeDate, :StandortID, :Geloscht, :Optionen, :DokumentArt)",
                                                           parameters);

        return command;
    }
    
    /// <summary>
    /// Gets the DokumentArt value of the given email since MailDirection is not a flags enum.
    /// </summary>
    /// <param name="mail">The mail object to retrieve the DokumentArt for.</param>
    /// <returns>The integer value of the given mail's <see cref="MailDirection"/>.</returns>
    private static int GetDokumentArtValueForMail(EmailDto mail)
    {
        // The mapped numbers are the values stored in DokumentArt; any other direction is stored
        // as 0, like Internal.
        return mail.Direction switch
        {
            MailDirection.Incoming => 1,
            MailDirection.Outgoing => 2,
            MailDirection.Internal => 0,
            _ => 0
        };
    }

    /// <summary>
    /// Creates the IDbCommand for the data of a single dossier entry to be archived.
    /// </summary>
    /// <param name="connection">The active <see cref="IRagDbConnection"/>.</param>
    /// <param name="dossier">Data about the dossier that the document was archived in.</param>
    /// <param name="user">Contains details about the archiving user in winmacs.</param>
    /// <param name="documentAutoRel">The <see cref="Guid"/> identifying the document.</param>
    /// <returns>The database command to create the entry in the Dokumente Akten table.</returns>
    private IDbCommand CreateScanMacsDocumentDossier(IRagDbConnection connection, Dossier dossier, User user, Guid documentAutoRel)
    {
        string registerNumberPrefix = GetRegisterPrefix(dossier);

        RagRequestParam[] parameters =
        [
            new RagRequestParam("AutoRel", DbType.Guid, Guid.NewGuid()),
            new RagRequestParam("DokumentLink", DbType.Guid, documentAutoRel),
            new RagRequestParam("ApplicationId", DbType.Int32, null),
            new RagRequestParam("AkteMasterArt", DbType.Int32, dossier.MasterArt),
            new RagRequestParam("AkteMasterLink", DbType.Guid, dossier.Id),
            new RagRequestParam("RegisterNr", DbType.String, registerNumberPrefix + dossier.ReferenceNumber),
            new RagRequestParam("AkteDisplay", DbType.String, dossier.Case),
            new RagRequestParam("LastChangeDate", DbType.DateTime, DateTime.Now),
            new RagRequestParam("LastChangeUser", DbType.String, user.Username),
        ];

        var command = connection.CreateParametrizedCommand(
                                                           @"INSERT INTO DokumenteAkten (AutoRel, DokumentLink, ApplicationId, AkteMasterArt, AkteMasterLink, RegisterNr, AkteDisplay, LastChangeDate, LastChangeUser)
              VALUES (:AutoRel, :DokumentLink, :ApplicationId, :AkteMasterArt, :AkteMasterLink, :RegisterNr, cast(:AkteDisplay as ShortString(100)), :LastChangeDate, :LastChangeUser)",
                                                           parameters);


        return command;
    }

    /// <summary>
    /// Gets the notary register prefix for the given dossier.
    /// </summary>
    /// <param name="dossier">The dossier the given document was archived in.</param>
    /// <returns>The notary register prefix of the given dossier.</returns>
    private string GetNotaryPrefix(Dossier dossier)
    {
        var licenseChecker = DI.Resolve<ILicenseInfo>();

        // Without the notary licence the prefix is empty and no query runs.
        if (licenseChecker.LicensedWinMacsNotaryDossiers)
        {
            // Under unit tests the lookup always uses the AppDb alias, regardless of the
            // alias this instance was built with.
            var dbAlias = UnitTestDetector.IsUnitTest() ? RagDbAliasType.AppDb : _ragDbAliasType;

            using var ragDac = DI.Resolve<IRagDataAccess>();
            using var connection = ragDac.GetNexusDbConnection(RagProduct.Aktenfinder, dbAlias);
            using var command = connection.CreateParametrizedCommand(
                                                                     "SELECT NotariatNr FROM Notarakten WHERE AutoRel = :DossierId",
                                                                     new RagRequestParam("DossierId", DbType.Guid, dossier.Id));

            DataTable dataTable;

            using IDbTransaction transaction = connection.BeginTransaction(IsolationLevel.Snapshot);

            try
            {
                dataTable = connection.LoadDataTable(command, transaction);
                
                transaction.Commit();
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                DI.Resolve<ILogger>().Error(ex);
                throw;
            }
            
            // Zero or several matching rows give an empty prefix, and so does a NULL NotariatNr.
            if (dataTable.Rows.Count == 1)
            {
                return dataTable.Rows[0].Field<string>("NotariatNr") ?? string.Empty;
            }
        }

        return string.Empty;
    }

    public string GetRegisterPrefix(Dossier dossier)
    {
        // MasterArt is an int and is compared against the enum values cast to int.
        var regNumberPrefix = dossier.MasterArt switch
        {
            (int)WinMacsDossierType.Notary => GetNotaryPrefix(dossier),
            (int)WinMacsDossierType.Lawsuit => "I",
            _ => ""
        };
        return regNumberPrefix;
    }
}
