/*
 * Wraps one Outlook mail with its addresses, attachments and import state, and turns it into
 * files, a proposal DTO and status values for the UI. Save writes the mail under a folder named
 * after Id, and GetSavedFolder and Delete find and remove that folder again, but only in the
 * regular file directory, not the preview one. ToDto sends Id, direction and the sender and
 * recipient addresses as a ProposeDto. GetImportStatus and the two encryption checks read the
 * attachment lists, so RealAttachments, EmbeddedAttachments and MailAsFile must be set before they
 * are called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Mail;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Aktenfinder.Util;
using Valrarix.Components.DependencyInjection;
using Valrarix.DataTransfer.Enums;
using Valrarix.DataTransfer.Models;
using NLog;
using Valrarix.DataTransfer.Models.DTOs;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;

namespace Valrarix.Aktenfinder.Models;

public class Email
{
    public string Id { get; set; }
    public string EntryId { get; set; }
    public string MessageId { get; set; }
    public MailItem MailItem { get; set; }
    public string Sender { get; set; }
    public string SenderAddress { get; set; }
    public List<EmailRecipient> Recipients { get; set; }
    public List<EmailRecipient> CC { get; set; }
    public List<EmailRecipient> BCC { get; set; }
    public string Subject { get; set; }
    public string Name { get; set; }
    public DateTime DateReceived { get; set; }
    public DateTime DateSent { get; set; }
    public MailDirection Direction { get; set; }
    public string Body { get; set; }
    public ImportInformation ImportInformation { get; set; } = new();

    public EmailAttachment MailAsFile { get; set; }
    
    public List<EmailAttachment> RealAttachments { get; set; }
    public List<EmailAttachment> EmbeddedAttachments { get; set; }

    /// <summary>
    /// Results come in a fixed order: the mail-as-file entry when requested, then real attachments,
    /// then embedded ones.
    /// </summary>
    public List<EmailAttachment> GetAllAttachments(bool includeMailAsFile = false)
    {
        List<EmailAttachment> allAttachments = new();
        if (includeMailAsFile) allAttachments.Add(MailAsFile);

        allAttachments.AddRange(RealAttachments);
        allAttachments.AddRange(EmbeddedAttachments);
        return allAttachments;
    }

    public List<Folder> Folders { get; set; }

    /// <summary>
    ///     Indicates whether this instance should be considered in an ongoing process.
    ///     In the ui this value is bound to the the 'IsChecked' property of the matching email representation.
    /// </summary>
    public bool? IsSelected { get; set; }

    public bool IsImportFinished { get; set; }
    public ImportStatus ImportStatus { get; set; }
    public string ImportStatusIcon { get; set; } = string.Empty;
    public ImportHistory ImportHistory { get; set; } = new();
    public SolidColorBrush LabelColor { get; set; }

    /// <summary>
    /// The target path is the chosen base directory plus Id, then Id plus extension. For Id "abc"
    /// and olMSG that is ".../abc/abc.msg". An existing file is returned as is and never
    /// overwritten, so repeated calls give the same path without saving again.
    /// </summary>
    public string Save(OlSaveAsType fileType, bool saveToPreviewFolder = false)
    {
        try
        {
            string dirPath = Path.Combine(saveToPreviewFolder ? DirectoryHelper.GetFilesPreviewDir() : DirectoryHelper.GetFileDir(), Id);
            Directory.CreateDirectory(dirPath);
            // Only olDoc and olMSG are accepted. Any other type throws here, after the directory
            // has already been created.
            string fileExtension = fileType switch
            {
                OlSaveAsType.olDoc => ".doc",
                OlSaveAsType.olMSG => ".msg",
                _ => throw new InvalidOperationException($"Filetype '{fileType}' not supported.")
            };
            string filePath = Path.Combine(dirPath, Id + fileExtension);
            if (!File.Exists(filePath))
            {
                MailItem.SaveTo(filePath);
            }

            return filePath;
        }
        catch (System.Exception e)
        {
            DI.Resolve<ILogger>().Error(e, $"Error saving mail '{Id}' as file.");
            // The error is logged and then rethrown, so callers still have to handle the failure.
            throw;
        }
    }

    /// <summary>
    /// Deletes the folder found by GetSavedFolder. Errors are logged and swallowed, so callers get
    /// no sign of failure.
    /// </summary>
    public void Delete()
    {
        try
        {
            string dirPath = GetSavedFolder();
            if (!string.IsNullOrWhiteSpace(dirPath)) FileHelper.DeleteDirectory(dirPath);
        }
        catch (System.Exception e)
        {
            DI.Resolve<ILogger>().Error(e, $"Error deleting files of email '{Id}'.");
        }
    }

    /// <summary>
    /// Returns null when the folder does not exist. Files saved with saveToPreviewFolder are not
    /// found here.
    /// </summary>
    public string GetSavedFolder()
    {
        string dirPath = Path.Combine(DirectoryHelper.GetFileDir(), Id);
        if (Directory.Exists(dirPath)) return dirPath;
        return null;
    }

    public ProposeDto ToDto()
    {
        return new ProposeDto
        {
            MailId = Id,
            Direction = Direction,
            SenderAddress = SenderAddress,
            ToRecipientAddresses = GetMailAddresses(Recipients),
            CCAddresses = GetMailAddresses(CC),
            BCCAddresses = GetMailAddresses(BCC)
        };
    }

    /// <summary>
    /// An explicit status other than NotImported wins. Otherwise the status comes from the mail
    /// file and all attachments: if all three of three are finished and one has Error, the result
    /// is Error; if all are finished with no Error, Success; if any is unfinished, NotImported.
    /// </summary>
    public ImportStatus GetImportStatus()
    {
        if (ImportStatus != ImportStatus.NotImported) return ImportStatus;

        List<EmailAttachment> attachmentsAndMailAsFile = new() { MailAsFile };
        attachmentsAndMailAsFile.AddRange(GetAllAttachments());
        if (attachmentsAndMailAsFile.All(x => x.IsImportFinished))
            return attachmentsAndMailAsFile.Any(x => x.ImportStatus == ImportStatus.Error) ? ImportStatus.Error : ImportStatus.Success;
        
        return ImportStatus.NotImported;
    }

    /// <summary>
    /// Clears the selection on the mail and on every attachment, including the mail-as-file entry.
    /// </summary>
    public void SetIsSelectedForImportToFalse()
    {
        IsSelected = false;
        
        foreach (var attachment in GetAllAttachments(includeMailAsFile: true))
        {
            attachment.IsSelectedForImport = false;
        }
    }

    /// <summary>
    /// Gives one address per recipient, in list order.
    /// </summary>
    private static List<string> GetMailAddresses(List<EmailRecipient> recipients)
    {
        return recipients.Select(recipient => recipient.EmailAddress).ToList();
    }

    /// <summary>
    /// Looks only at attachments selected for import; the mail-as-file entry is skipped. It returns
    /// false as soon as one of them still has Unknown status, and true when none are selected.
    /// </summary>
    public bool IsPasswordProtectionEvaluationFinished()
    {
        foreach (var attachment in GetAllAttachments())
        {
            if (attachment.IsSelectedForImport)
            {
                if (attachment.EncryptionInfo.EncryptionStatus == EncryptionStatus.Unknown)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Only the plain Encrypted status counts here. Unknown and EncryptedAndUserChoseToNotUnlock do
    /// not, although EncryptionInfo.IsLocked treats both as locked.
    /// </summary>
    public bool HasLockedAttachments()
    {
        foreach (var attachment in GetAllAttachments())
        {
            if (attachment.IsSelectedForImport)
            {
                if (attachment.EncryptionInfo.EncryptionStatus == EncryptionStatus.Encrypted)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// A blank or whitespace subject falls back to the fixed German text. Other subjects are passed
    /// through TrimStringToLength with a limit of 75.
    /// </summary>
    public string GetEvent()
    {
        if (!string.IsNullOrWhiteSpace(Subject))
            return Subject.TrimStringToLength(75, true);
        return "Kein Betreff";
    }
}
