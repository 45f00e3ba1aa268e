/*
 * Converts Outlook mail items into Email models for the import view. Each mail gets identifiers, a
 * sender, recipients split into To, CC and BCC, a direction and a body. A synthetic .msg
 * attachment represents the mail itself, and MailService's real and embedded attachment lists
 * become attachment models. These are grouped into folders: the mail file always comes first,
 * followed by real and embedded attachments when present. MailItemsToModel maps a batch, skips
 * mails that fail, and reports how many failed in a single message box; the SelectEmbedded setting
 * controls default selection.
 */
using NLog;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.Properties;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Aktenfinder.UI;
using Valrarix.Components.DependencyInjection;
using Valrarix.DataTransfer.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Valrarix.Aktenfinder.Mail
{
    public static class MailMapper
    {
        /// <summary>
        /// The model is filled in dependency order. The Id must exist before recipients and
        /// attachments, and AttachmentsToModel throws on an empty Id. Any failure is logged with
        /// the mail's identifier and rethrown for the batch caller to count.
        /// </summary>
        public static Email MailItemToModel(Microsoft.Office.Interop.Outlook.MailItem mailItem, MailDirection mailDirection = MailDirection.NotSet)
        {
            try
            {
                Email mail = new Email
                {
                    Id = mailItem.GetMailItemIdentifier(),
                    EntryId = mailItem.EntryID,
                    MessageId = mailItem.GetMessageId(),
                    MailItem = mailItem,
                    Sender = mailItem.SenderName,
                    SenderAddress = MailService.GetSMTPAddressForSender(mailItem) ?? "Unbekannt"
                };

                mail.Recipients = RecipientsToModel(mailItem, mail.Id, RecipientType.To);
                mail.CC = RecipientsToModel(mailItem, mail.Id, RecipientType.CC);
                mail.BCC = RecipientsToModel(mailItem, mail.Id, RecipientType.BCC);
                mail.Subject = mailItem.Subject;
                mail.DateReceived = mailItem.ReceivedTime;
                mail.DateSent = mailItem.SentOn;

                // With NotSet the direction is derived from the partly built model, so the sender
                // and recipients must already be filled in above.
                if (mailDirection == MailDirection.NotSet)
                {
                    mail.Direction = MailService.GetMailDirection(mail);
                }
                else
                {
                    mail.Direction = mailDirection;
                }

                mail.Body = mailItem.Body;
                mail.Name = string.IsNullOrWhiteSpace(mailItem.Subject) ? "(kein Betreff)" : mailItem.Subject;
                // The mail file name and owner come from Subject and Id, so this step has to
                // follow their assignment.
                mail.MailAsFile = EmailFileToAttachmentModel(mail);
                mail.EmbeddedAttachments = AttachmentsToModel(MailService.GetEmbeddedMailAttachments(mailItem), mail.Id);
                mail.RealAttachments = AttachmentsToModel(MailService.GetRealMailAttachments(mailItem), mail.Id);
                mail.ImportInformation.IsSelectedForImport = true;
                // The import date is computed from the model after its dates and direction are
                // set.
                mail.ImportInformation.Date = MailService.GetImportInformationDateForMail(mail);
                mail.ImportStatus = ImportStatus.NotImported;
                // This reads EmbeddedAttachments, so it must run after the attachment lists are
                // built.
                mail.IsSelected = GetIsSelectedValueForMail(mail);
                mail.LabelColor = ThemeHelper.GetLabelColor(ImportStatus.NotImported);

                // Init depending on the mail
                mail.Folders = new List<Folder>();

                Folder emailFolder = new Folder()
                {
                    Name = "E-Mail als Datei",
                    Attachments = new List<EmailAttachment>
                    {
                        mail.MailAsFile
                    }
                };
                mail.Folders.Add(emailFolder);

                if (mail.RealAttachments.Count > 0)
                {
                    Folder attachmentsFolder = new Folder()
                    {
                        Name = "Anhänge",
                        Attachments = mail.RealAttachments
                    };
                    mail.Folders.Add(attachmentsFolder);
                }

                if (mail.EmbeddedAttachments.Count > 0)
                {
                    Folder embeddedFolder = new Folder()
                    {
                        Name = "Eingebettete Dateien",
                        Attachments = mail.EmbeddedAttachments
                    };
                    mail.Folders.Add(embeddedFolder);
                }

                return mail;
            }
            catch (Exception exception)
            {
                DI.Resolve<ILogger>().Error(exception, $"Mapping MailItem '{mailItem.GetMailItemIdentifier()}' to Email model failed.");
                throw;
            }
        }

        /// <summary>
        /// areOutgoingMails forces Outgoing for every mail; otherwise each direction is detected. A
        /// failed mail is already logged and is only counted here. For example, 5 mails with 2
        /// failures return 3 models and show a count of 2.
        /// </summary>
        public static List<Email> MailItemsToModel(IEnumerable<Microsoft.Office.Interop.Outlook.MailItem> mailItemList, bool areOutgoingMails = false)
        {
            List<Email> mailList = new List<Email>();
            int numberOfErrors = 0;

            foreach (Microsoft.Office.Interop.Outlook.MailItem mailItem in mailItemList)
            {
                try
                {
                    if (areOutgoingMails)
                    {
                        Email mail = MailItemToModel(mailItem, MailDirection.Outgoing);
                        mailList.Add(mail);
                    }
                    else
                    {
                        Email mail = MailItemToModel(mailItem);
                        mailList.Add(mail);
                    }
                }
                catch
                {
                    numberOfErrors += 1;
                }
            }

            if (numberOfErrors > 0)
            {
                MessageBox.Show(string.Format("Bei der Verarbeitung der ausgewählten E-Mails ist ein Fehler aufgetreten. Anzahl der nicht korrekt verarbeiteten E-Mails: {0}", numberOfErrors), "WM Smartmail");
            }

            return mailList;
        }

        private static EmailRecipient RecipientToModel(Microsoft.Office.Interop.Outlook.Recipient recipient, string emailId)
        {
            EmailRecipient emailRecipient = new EmailRecipient
            {
                Id = Guid.NewGuid(),
                EmailId = emailId,
                Name = recipient.Name,
                Type = (RecipientType)recipient.Type,
                EmailAddress = MailService.GetSMTPAddressForRecipient(recipient) ?? "Unbekannt"
            };
            return emailRecipient;
        }

        /// <summary>
        /// The Outlook Recipients collection is 1-based, hence 1..Count. Each branch keeps only
        /// recipients of the matching type.
        /// </summary>
        public static List<EmailRecipient> RecipientsToModel(Microsoft.Office.Interop.Outlook.MailItem mailItem, string emailId, RecipientType type)
        {
            List<EmailRecipient> recipientList = new List<EmailRecipient>();

            for (int i = 1; i <= mailItem.Recipients.Count; i++)
            {
                switch (type)
                {
                    case RecipientType.To:
                        if (mailItem.Recipients[i].Type == (int)RecipientType.To)
                        {
                            recipientList.Add(RecipientToModel(mailItem.Recipients[i], emailId));
                        }
                        break;

                    case RecipientType.CC:
                        if (mailItem.Recipients[i].Type == (int)RecipientType.CC)
                        {
                            recipientList.Add(RecipientToModel(mailItem.Recipients[i], emailId));
                        }
                        break;

                    case RecipientType.BCC:
                        if (mailItem.Recipients[i].Type == (int)RecipientType.BCC)
                        {
                            recipientList.Add(RecipientToModel(mailItem.Recipients[i], emailId));
                        }
                        break;
                }
            }
            return recipientList;
        }

        public static List<EmailAttachment> AttachmentsToModel(List<Microsoft.Office.Interop.Outlook.Attachment> attachments, string emailId)
        {
            // The Id is checked before the empty-list shortcut, so an empty Id throws even when
            // there are no attachments.
            if (string.IsNullOrWhiteSpace(emailId))
            {
                throw new ArgumentException("emailId must not be empty.");
            }

            if (attachments.Count == 0)
            {
                return new List<EmailAttachment>();
            }
            else
            {
                List<EmailAttachment> attachmentList = new List<EmailAttachment>();
                // The loop counts from 1 like Outlook collections, but the list is a zero-based
                // List, hence the index i - 1 throughout.
                for (int i = 1; i <= attachments.Count; i++)
                {
                    EmailAttachment attachment = new EmailAttachment
                    {
                        Id = Guid.NewGuid(),
                        EmailId = emailId,
                        FileName = attachments[i - 1].FileName.RemoveForbiddenChars().TrimStringToLength(100, false),
                        DisplayName = attachments[i - 1].DisplayName,
                        Attachment = attachments[i - 1],
                        IsEmailFile = false,
                        FileType = MailService.GetAttachmentFileType(attachments[i - 1]),
                        IsEmbedded = MailService.IsAttachmentEmbedded(attachments[i - 1]),
                        ImportStatus = ImportStatus.NotImported,
                        LabelColor = ThemeHelper.GetLabelColor(ImportStatus.NotImported)
                    };
                    // If the file mask setting is not set to true, always mark embedded files as not selected.
                    attachment.IsSelectedForImport = !attachment.IsEmbedded || Settings.Default.SelectEmbedded;
                    // The encryption flag depends on the file type computed in the initializer
                    // above.
                    attachment.SupportsEncryption = AttachmentService.FileTypeSupportsPasswordProtection(attachment.FileType);
                    attachmentList.Add(attachment);
                }
                return attachmentList;
            }
        }

        /// <summary>
        /// A blank subject gives a name of the new GUID plus ".msg". Otherwise the subject is
        /// cleaned and cut to 100 characters before ".msg" is added, so the name is at most 104
        /// characters. The same GUID becomes the attachment Id, and Attachment stays null because
        /// the mail item itself is the file.
        /// </summary>
        private static EmailAttachment EmailFileToAttachmentModel(Email mail)
        {
            var attachmentId = Guid.NewGuid();

            string fileName;

            if (string.IsNullOrWhiteSpace(mail.Subject))
            {
                fileName = attachmentId + ".msg";
            }
            else
            {
                fileName = mail.Subject.RemoveForbiddenChars().TrimStringToLength(100, false) + ".msg";
            }

            EmailAttachment attachment = new EmailAttachment
            {
                Id = attachmentId,
                EmailId = mail.Id,
                FileName = fileName,
                DisplayName = fileName,
                Attachment = null,
                IsEmailFile = true,
                FileType = "MSG",
                IsEmbedded = false,
                IsSelectedForImport = true,
                ImportStatus = ImportStatus.NotImported,
                LabelColor = ThemeHelper.GetLabelColor(ImportStatus.NotImported),
                SupportsEncryption = false
            };
            return attachment;
        }

        /// <summary>
        /// Returns null when embedded files are not auto-selected and the mail has some. In that
        /// case those attachments start unselected while the mail file and real attachments start
        /// selected, so the mail's selection is mixed. Otherwise it returns true.
        /// </summary>
        private static bool? GetIsSelectedValueForMail(Email mail)
        {
            if (!Settings.Default.SelectEmbedded && mail.EmbeddedAttachments.Any())
            {
                return null;
            }
            return true;
        }
    }
}
