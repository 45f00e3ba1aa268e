using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using NLog;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.Outlook;
using Valrarix.Aktenfinder.Properties;
using Valrarix.Components.DependencyInjection;
using Valrarix.DataTransfer.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Folder = Microsoft.Office.Interop.Outlook.Folder;

namespace Valrarix.Aktenfinder.Mail
{
    /// <summary>
    /// Static helpers around Outlook MailItem objects: attachment sorting, SMTP address lookup,
    /// direction, import marks, smartmail ids and folder searches by id.
    /// </summary>
    public static class MailService
    {
        private const string FilterProperty = "CreationTime";
        /// <summary>
        /// Matches reply and forward markers such as "AW:", "[FW]", "RE -" or "WG:" at any
        /// position, plus trailing closing brackets; the match is case-insensitive because
        /// TrimOutlookPrefixes passes IgnoreCase.
        /// </summary>
        private const string RegexMailSubjectPrefixes = @"([\[\(] *)?\b(AW|RE|FWD|FW|WG?) *([-:;)\]][ :;\])-]*|$)|\]+ *$";

        /// <summary>
        /// Gets embedded attachments from a specific mail item, because those are not handled like real attachments
        /// </summary>
        public static List<Attachment> GetEmbeddedMailAttachments(MailItem mailItem)
        {
            CheckMailParameter(mailItem);

            List<Attachment> embeddedAttachments  = new List<Attachment>();
            // Outlook collections are 1-based, so the index runs from 1 up to and including Count.
            for (int i = 1; i <= mailItem.Attachments.Count; i++)
            {
                if (IsAttachmentEmbedded(mailItem.Attachments[i]))
                {
                    embeddedAttachments.Add(mailItem.Attachments[i]);
                }
            }

            return embeddedAttachments;
        }

        /// <summary>
        /// Gets the mail attachments using the body of the mailItem. Preferably for a large amount of mailitems
        /// </summary>
        /// <param name="mailItem">Mailitem to get attachments from</param>
        /// <returns>List of attachments that are not embedded</returns>
        public static List<Attachment> GetRealMailAttachments(MailItem mailItem)
        {
            CheckMailParameter(mailItem);
            var attachments = new List<Attachment>();

            //Body is in plain text
            if (mailItem.BodyFormat == OlBodyFormat.olFormatPlain && mailItem.Attachments.Count > 0)
            {
                // Plain text bodies cannot embed anything, so every attachment counts as real. A
                // plain text mail without attachments falls through and still returns an empty
                // list.
                attachments.AddRange(mailItem.Attachments.Cast<object>().Select(attachment => attachment as Attachment));
                return attachments;
            }
            //Body is in rich text format (RTF)
            if (mailItem.BodyFormat == OlBodyFormat.olFormatRichText)
            {
                // RTF bodies keep inline objects as attachments whose attach method is 6; those
                // are left out.
                attachments.AddRange(mailItem.Attachments.Cast<object>().Select(attachment => attachment as Attachment).Where(CheckPrAttachMethodProperty));
            }
            //Body is in html
            else if (mailItem.BodyFormat == OlBodyFormat.olFormatHTML)
            {
                // HTML bodies reference inline images through attachments whose attach method is
                // 4; those are left out.
                attachments.AddRange(mailItem.Attachments.Cast<object>().Select(attachment => attachment as Attachment).Where(CheckAttMhtmlRefProperty));
            }
            // Any other body format yields an empty list.
            return attachments;
        }

        private static bool CheckPrAttachMethodProperty(Attachment attachment)
        {
            // Reads the MAPI attach method (0x3714, type 0003 = integer). It returns false only
            // for the value 6.
            return !((int)attachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x37140003") == 6);
        }

        private static bool CheckAttMhtmlRefProperty(Attachment attachment)
        {
            // Same attach method property, here it returns false only for the value 4, so
            // IsAttachmentEmbedded treats only 4 as embedded.
            return !((int)attachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x37140003") == 4);
        }

        public static bool IsAttachmentEmbedded(Attachment attachment)
        {
            if (attachment == null)
            {
                throw new ArgumentNullException("attachment");
            }
            // Cannot use CallBack function, used by GetMailAttachments, because of missing Attachment parameter
            return !CheckAttMhtmlRefProperty(attachment);
        }
         
        public static string GetAttachmentFileType(Attachment attachment)
        {
            // A name like "report.pdf" gives "PDF"; a name without an extension gives an empty
            // string and the fallback below.
            string result = Path.GetExtension(attachment.FileName).TrimStart('.').ToUpper();
            if (!string.IsNullOrWhiteSpace(result))
            {
                return result;
            }
            return "Unbekannt";
        }

        /// <summary>
        /// Returns the SMTP address for the sender of a mail item
        /// See https://docs.microsoft.com/en-us/office/vba/outlook/Concepts/Forms/example-retrieve-the-true-smtp-e-mail-address-of-the-sender
        /// </summary>
        public static string GetSMTPAddressForSender(MailItem mail)
        {
            try
            {
                // Exchange senders carry an internal address in SenderEmailAddress, so the SMTP
                // form is read from MAPI property 0x5D0A (string).
                if (mail.SenderEmailType == "EX")
                {
                    return mail.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x5D0A001F").ToString();
                }
                return mail.SenderEmailAddress;
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, $"Error getting SMTP address for sender '{mail.SenderName}'.");
                // Callers get null instead of an exception when the lookup fails.
                return null;
            }
        }

        public static string GetSMTPAddressForRecipient(Recipient recipient)
        {
            try
            {
                // For Exchange recipients Address is not an SMTP address, so MAPI property 0x39FE
                // (string) is read instead.
                if (recipient.AddressEntry.Type == "EX")
                {
                    return recipient.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x39FE001F").ToString();
                }

                return recipient.Address;
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, $"Error getting SMTP address for recipient '{recipient.Name}'.");
                return null;
            }
        }

        public static string RecipientsListToString(List<EmailRecipient> list)
        {
            string result = string.Empty;
            foreach (EmailRecipient recipient in list)
            {
                if (!string.IsNullOrWhiteSpace(recipient.Name))
                {
                    // Names are joined with "; " and blank names are skipped. For example "A", "",
                    // "B" gives "A; B"; an empty list gives an empty string.
                    result = (!string.IsNullOrWhiteSpace(result) ? result + "; " + recipient.Name : recipient.Name);
                }
            }
            return result;
        }

        public static Email GetCorrespondingMailForAttachment(ObservableCollection<Email> mails, EmailAttachment mailAttachment)
        {
            if (mails.Count == 0)
            {
                throw new ArgumentException("Mail list must not be empty.");
            }
            if (mailAttachment == null)
            {
                throw new ArgumentNullException("mailAttachment");
            }
            // First throws if no mail has the attachment's EmailId.
            return mails.First(x => x.Id == mailAttachment.EmailId);
        }

        public static BitmapSource GetAttachmentFileIcon(string path)
        {
            System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(path);
            if(icon == null)
            {
                throw new ArgumentNullException("icon");
            }
            // Converts the icon handle into a WPF image at the icon's own size.
            BitmapSource bmp = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            if(bmp == null)
            {
                throw new ArgumentNullException("bmp");
            }
            return bmp;
        }

        public static void SetImportedFlag(MailItem mailItem, Email mail)
        {
            mailItem.FlagIcon = OlFlagIcon.olBlueFlagIcon;
            // The message id is appended so the flag text identifies which imported record the
            // mail belongs to.
            mailItem.FlagRequest = "Imported" + mail.MessageId;
            return;
        }

        public static void SetImportedCategory(MailItem mailItem)
        {
            // Set before the category is registered and again in finally. The mail ends up tagged
            // even if registering the category in the session throws.
            mailItem.Categories = AppendCategory(mailItem.Categories, "Imported");
            //Call AddMailCatgegory (due to problems with Outlook 2010)
            try
            {
                AddMailCategory("Imported");
            }
            catch(Exception e)
            {
                DI.Resolve<ILogger>().Error(e);
            }
            finally
            {
                mailItem.Categories = AppendCategory(mailItem.Categories, "Imported");
            }
        }

        private static string AppendCategory(string categories, string categoryName)
        {
            string separator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            if (string.IsNullOrWhiteSpace(categories))
            {
                return categoryName;
            }
            if (categories.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries).Any(c => c.Trim() == categoryName))
            {
                return categories;
            }
            return categories + separator + " " + categoryName;
        }

        /// <summary>
        /// Method to add a category to the MailCategories collection
        /// </summary>
        /// <param name="categoryName"></param>
        private static void AddMailCategory(string categoryName)
        {
            Categories categories = Globals.ThisAddIn.Application.Session.Categories;
            //Check if the category already exist, if not add it
            if (!MailCategoryExists(categoryName))
            {
                // Always adds "Imported", whatever categoryName is passed.
                categories.Add("Imported", OlCategoryColor.olCategoryColorDarkBlue, Type.Missing);
            }
        }

        /// <summary>
        /// Method to check if the category exists
        /// </summary>
        /// <returns>true if the category exists, otherwise false</returns>
        private static bool MailCategoryExists(string categoryName)
        {
            try
            {
                // The indexer may throw for an unknown name, so both null and an exception mean
                // the category does not exist.
                var existingCategory = Globals.ThisAddIn.Application.Session.Categories[categoryName];
                // We have the category, return true
                return (existingCategory != null);
            }
            // We don't have the category, return false
            catch
            {
                return false;
            }
        }

        public static string GetMailContentToAnalyze(Email mail)
        {
            string content = string.Empty;
            // With both settings off the result is empty. With only SearchBody on, the result
            // starts with a space.
            if (Settings.Default.SearchSubject)
            {
                content = mail.Subject;
            }
            if (Settings.Default.SearchBody)
            {
                content = content + " " + mail.Body;
            }
            return content;
        }

        public static MailDirection GetMailDirection(Email mail)
        {
            if (mail == null)
            {
                throw new ArgumentNullException("mail");
            }
            if (mail.MailItem == null)
            {
                throw new ArgumentNullException(nameof(mail.MailItem));
            }
            try
            {
                // Assumes the mail sits in a Folder. Any cast or COM failure ends in the catch and
                // gives Unknown.
                Folder folder = (Folder) mail.MailItem.Parent;
                Store storeOfMail = folder.Store;
                List<OutlookStore> outlookStores = OutlookStoreService.GetOutlookStores();
                foreach (OutlookStore outlookStore in outlookStores)
                {
                    if (outlookStore.DisplayName == storeOfMail.DisplayName)
                    {
                        // Outgoing only when the mail's store matches a known store and the sender
                        // matches that store's name or one of the user's addresses. Everything
                        // else, including stores missing from the list, counts as In.
                        if (outlookStore.DisplayName == mail.Sender || outlookStore.DisplayName == mail.SenderAddress || outlookStore.CurrentUserExAddress == mail.SenderAddress || outlookStore.CurrentUserSmtpAddress == mail.SenderAddress)
                        {
                            return MailDirection.Out;
                        }
                    }
                }
                return MailDirection.In;
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, $"Error getting mail direction of mail '{mail.Id}'.");
                return MailDirection.Unknown;
            }
        }

        /// <summary>
        /// Returns either DateReceived or DateSend of email as ImportInformation date. We use the respective date from Outlook,
        /// because these can differ from the date that is recognized when analyzing the mail by smartmail backend.
        /// </summary>
        public static DateTime GetImportInformationDateForMail(Email mail)
        {
            // Now stays in place for a direction other than In or Out.
            DateTime date = DateTime.Now;
            switch (mail.Direction)
            {
                case MailDirection.In:
                    date = mail.DateReceived;
                    break;
                case MailDirection.Out:
                    date = mail.DateSent;
                    break;
            }
            // Fallback, in case of unrealistic data set by mail client, set the date to now
            if (date < System.DateTime.Now.AddYears(-20))
            {
                date = DateTime.Now;
            }
            return date;
        }

        private static void CheckMailParameter(MailItem mailItem)
        {
            if (mailItem == null)
            {
                throw new ArgumentNullException("mailItem");
            }
        }

        /// <summary>
        /// Checks, if this mailitem already has been assigned a smartmail id.
        /// If not it will be assigned one using a custom mail property field and the mailitem is being saved.
        /// </summary>
        /// <param name="mailItem"></param>
        public static void AddSmartmailIdToMailItem(MailItem mailItem)
        {
            string smartmailId = MailItemExtensions.GetSmartmailId(mailItem);
            if (string.IsNullOrWhiteSpace(smartmailId))
            {
                // A new GUID is written only when none exists, and the item is saved so the id
                // survives until the Sent folder lookup.
                MailItemExtensions.AddCustomProperty(mailItem, "WM Smartmail ID", System.Guid.NewGuid().ToString());
                mailItem.Save();
            }
        }

        /// <summary>
        /// Checks, if this mailitem already has been assigned a smartmail client id, which is unique per device.
        /// If not it will be assigned one using a custom mail property field and the mailitem is being saved.
        /// </summary>
        /// <param name="mailItem"></param>
        public static void AddSmartmailClientIdToMailItem(MailItem mailItem)
        {
            string smartmailClientId = MailItemExtensions.GetSmartmailClientId(mailItem);
            if (string.IsNullOrWhiteSpace(smartmailClientId))
            {
                // The client id identifies this device. SentMailsFolderItemAdded compares it to
                // tell mails sent from here.
                MailItemExtensions.AddCustomProperty(mailItem, "WM Smartmail Client ID", SmartmailClientIdService.Instance.ClientId);
                mailItem.Save();
            }
        }

        /// <summary>
        /// Returns the entry of MailItem from the folders that correspond to the passed ids in a regex statement for filtering and is successful if all ids have been found.
        /// </summary>
        public static GetMailItemsInFoldersResponse GetMailItemsInFoldersByIds(List<MAPIFolder> folders, List<MailTransferQueueItem> items, int retries = 0)
        {
            DI.Resolve<ILogger>().Info($"Getting mailItems for queued items: {items.Count}");
            // Queue items carry either an identifier hash or a smartmail id; each kind is matched
            // against its own property.
            List<string> hashIds = items.Where(item => item.IsHash).Select(item => item.Id).ToList();
            List<string> smartmailIds = items.Where(item => !item.IsHash).Select(item => item.Id).ToList();
            List<MailItem> mailItems = new List<MailItem>();
            // An empty folder or queue list counts as success with no results.
            if (folders.Count == 0 || items.Count == 0)
            {
                return new GetMailItemsInFoldersResponse
                {
                    IsSuccess = true,
                    Result = mailItems
                };
            }

            // Only items created since the start of yesterday are searched, using the short
            // date/time format of the current culture.
            string filter = $"[{FilterProperty}] >= '{DateTime.Today.AddDays(-1):g}'";
            try
            {
                foreach (MAPIFolder folder in folders)
                {
                    // Stops as soon as every queued id has a match.
                    if (mailItems.Count == items.Count)
                    {
                        break;
                    }
                    Items folderItems = folder.Items.Restrict(filter);
                    // Walks backwards, so the newest items are checked first on the usual
                    // creation-order sort.
                    for (int i = folderItems.Count; i > 0; i--)
                    {
                        if (mailItems.Count == items.Count)
                        {
                            break;
                        }
                        object folderItem = folderItems[i];
                        if (folderItem is MailItem mailItem)
                        {
                            string mailItemIdentifier = MailItemExtensions.GetMailItemIdentifier(mailItem);
                            string smartmailId = MailItemExtensions.GetSmartmailId(mailItem);
                            if (hashIds.Contains(mailItemIdentifier))
                            {
                                mailItems.Add(mailItem);
                                // Each id is removed after its first match, so duplicate copies of
                                // the same mail are not collected twice.
                                hashIds.Remove(mailItemIdentifier);
                            }
                            else if (smartmailIds.Contains(smartmailId))
                            {
                                mailItems.Add(mailItem);
                                smartmailIds.Remove(smartmailId);
                            }
                        }
                    }
                }
                if(items.Count != mailItems.Count)
                {
                    DI.Resolve<ILogger>().Warn($"Mails in folders not found for queued ids: {items.Count - mailItems.Count}");
                    if(retries < 3)
                    {
                        DI.Resolve<ILogger>().Info($"Retry {retries+1}...");
                        // Calls itself up to three more times (four passes in total) with the
                        // original lists. mailItems is rebuilt from scratch on every pass.
                        return GetMailItemsInFoldersByIds(folders, items, retries: ++retries);
                    }
                }
                else
                {
                    DI.Resolve<ILogger>().Info($"All {mailItems.Count} mails were found.");
                    return new GetMailItemsInFoldersResponse
                    {
                        IsSuccess = true,
                        Result = mailItems
                    };
                }
                // Reached only after the retries are used up. The partial result is still returned
                // along with the error.
                return new GetMailItemsInFoldersResponse
                {
                    IsSuccess = false,
                    Result = mailItems,
                    Error = $"Nicht alle versendete Mails ({items.Count - mailItems.Count}) konnten gefunden werden. Möglicherweise wurden diese verschoben oder gelöscht."
                };
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, "Error getting mailItems by ids for folders.");
                // On an exception, whatever was collected before it is returned with IsSuccess
                // false.
                return new GetMailItemsInFoldersResponse
                {
                    IsSuccess = false,
                    Result = mailItems,
                    Error = e.Message
                };
            }
        }

        /// <summary>
        /// Returns a list of mail ids for all mailItems in this folder created between the from and to date. Without a from date the list is empty.
        /// </summary>
        public static List<string> GetMailIdsForMailItemsInFolder(Microsoft.Office.Interop.Outlook.MAPIFolder folder, DateTime? from, DateTime to)
        {
            List<string> mailIds = new List<string>();
            if (from == null)
            {
                return mailIds;
            }
            // Both bounds are inclusive and formatted at minute precision with the current
            // culture's "g" pattern.
            string filter = $"[{FilterProperty}] >= '{from:g}' AND [{FilterProperty}] <= '{to:g}'";
            try
            {
                Microsoft.Office.Interop.Outlook.Items items = folder.Items;
                items = items.Restrict(filter);
                // 1-based collection. Items that are not MailItem, such as reports, are skipped.
                for (int i = 1; i < items.Count + 1; i++)
                {
                    MailItem mailitem = items[i] as MailItem;
                    if (mailitem != null)
                    {
                        mailIds.Add(MailItemExtensions.GetMailItemIdentifier(mailitem));
                    }
                }
                return mailIds;
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, $"Error getting mailIds for folder '{folder.FolderPath}'.");
            }
            // After an error, the ids collected before the failure are returned.
            return mailIds;
        }

        /// <summary>
        /// Removes prefixes such as AW, FWD, ..., and quotation marks from raw mail subject.
        /// </summary>
        /// <param name="toTrim">The string such as "AW:" to remove prefixes from.</param>
        public static string TrimOutlookPrefixes(string toTrim)
        {
            // Regex stolen from Smartmail .NET library
            return Regex.Replace(toTrim, RegexMailSubjectPrefixes, "", RegexOptions.IgnoreCase);
        }
    }
}
