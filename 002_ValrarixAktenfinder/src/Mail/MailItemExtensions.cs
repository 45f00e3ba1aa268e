/*
 * Extension methods on Outlook mail items that save an item as a .doc or .msg file, read its
 * internet headers and message ID, attach typed user properties, and tag the item with an import
 * category. HeaderString reads the raw header block through a MAPI property. HeaderLookup parses
 * that block into a name-to-values lookup, which Headers and GetMessageIdFromHeader query.
 * GetMessageId tries the header first and falls back to a direct property read; each path logs and
 * swallows its own errors. AddImportedCategory first makes sure the category exists in the Outlook
 * session, then adds it to the item only when it is missing.
 */
using NLog;
using Valrarix.Aktenfinder.Properties;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Components.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Valrarix.Aktenfinder.Mail
{
    public static class MailItemExtensions
    {
        /// <summary>
        /// AddImportedCategory appends this text, and its Contains check looks for the same text.
        /// </summary>
        private const string SmartmailCategory = "Importiert mit WM Smartmail";

        /// <summary>
        /// The extension is upper-cased before the switch, so "a.msg" and "a.MSG" both save as MSG.
        /// Any other extension, including a path with none, is logged and rejected with
        /// InvalidOperationException. A null or empty path is rejected earlier with
        /// ArgumentNullException.
        /// </summary>
        public static void SaveTo(this Microsoft.Office.Interop.Outlook.MailItem mailItem, string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }
            string extension = System.IO.Path.GetExtension(filePath).ToUpper();
            switch (extension)
            {
                case ".DOC":
                    mailItem.SaveAs(filePath, Microsoft.Office.Interop.Outlook.OlSaveAsType.olDoc);
                    break;

                case ".MSG":
                    mailItem.SaveAs(filePath, Microsoft.Office.Interop.Outlook.OlSaveAsType.olMSG);
                    break;

                default:
                    DI.Resolve<ILogger>().Error($"Error while saving mailItem as file. File: '{filePath}'");
                    throw new InvalidOperationException($"File type '{extension}' not supported.");
            }
        }

        /// <summary>
        /// A header can occur several times, so every value for the name is returned. The lookup is
        /// built without a comparer, so "message-id" does not find "Message-ID". A missing header
        /// gives an empty array, never null.
        /// </summary>
        public static string[] Headers(this Microsoft.Office.Interop.Outlook.MailItem mailItem, string name)
        {
            ILookup<string, string> headers = HeaderLookup(mailItem);
            return headers.Contains(name) ? headers[name].ToArray() : Array.Empty<string>();
        }

        public static string GetMailItemIdentifier(this Microsoft.Office.Interop.Outlook.MailItem mailItem)
        {
            return MailHashingService.GetHash(mailItem);
        }

        /// <summary>
        /// The result is never null: the header value is used first, then the property value, and
        /// an empty string if both are empty.
        /// </summary>
        public static string GetMessageId(this Microsoft.Office.Interop.Outlook.MailItem mailItem)
        {
            string messageId = mailItem.GetMessageIdFromHeader();
            if (string.IsNullOrEmpty(messageId))
            {
                messageId = mailItem.GetMessageIdFromProperty();
                if (string.IsNullOrEmpty(messageId))
                {
                    messageId = string.Empty;
                }
            }
            return messageId;
        }

        private static string GetMessageIdFromHeader(this Microsoft.Office.Interop.Outlook.MailItem mailItem)
        {
            try
            {
                string[] headers = mailItem.Headers("Message-ID");
                // Exactly one Message-ID header is required. Zero or several give an empty string,
                // which makes GetMessageId fall back to the property read. A folded value can
                // still contain the line breaks kept by the header pattern, so it is normalised
                // and trimmed.
                return (headers.Length != 1 ? string.Empty : headers[0]).ReplaceEscapeCharsWithWhiteSpace().Trim();
            }
            catch (Exception exception)
            {
                DI.Resolve<ILogger>().Error(exception);
                return string.Empty;
            }
        }

        private static string GetMessageIdFromProperty(this Microsoft.Office.Interop.Outlook.MailItem mailItem)
        {
            try
            {
                // Any failure, such as a missing property or a value that is not a string, is
                // logged and becomes an empty string instead of propagating.
                return ((string)mailItem.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x1035001F")).ReplaceEscapeCharsWithWhiteSpace().Trim();
            }
            catch (Exception exception)
            {
                DI.Resolve<ILogger>().Error(exception);
                return string.Empty;
            }
        }

        /// <summary>
        /// When the header block is null or empty, an empty lookup is returned, so Contains is
        /// false and callers need no null check.
        /// </summary>
        private static ILookup<string, string> HeaderLookup(this Microsoft.Office.Interop.Outlook.MailItem mailItem)
        {
            string headerString = mailItem.HeaderString();
            if (string.IsNullOrEmpty(headerString))
            {
                return new List<Tuple<string, string>>().ToLookup((Tuple<string, string> x) => x.Item1, (Tuple<string, string> x) => x.Item2);
            }
            // Multiline lets ^ match at every line start. A key is letters, digits and hyphens,
            // and the colon plus following spaces or tabs are dropped. A value continues across a
            // CRLF followed by a space or tab, and must end in CRLF. For example, "Subject: Hi\r\n
            // there\r\n" yields key "Subject" and value "Hi\r\n there". A last line without a
            // trailing CRLF is not matched.
            return (from h in from Match item in Regex.Matches(headerString, "^(?<header_key>[-A-Za-z0-9]+)(?<seperator>:[ \\t]*)(?<header_value>([^\r\n]|\r\n[ \t]+)*)(?<terminator>\r\n)", RegexOptions.Multiline)
                                     select item
                    select h).ToLookup((Match h) => h.Groups["header_key"].Value, (Match h) => h.Groups["header_value"].Value);
        }

        private static string HeaderString(this Microsoft.Office.Interop.Outlook.MailItem mailItem)
        {
            return (string)mailItem.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x007D001E");
        }

        /// <summary>
        /// An int is registered as an integer field and a string as a text field; the true argument
        /// also adds the field to the folder. The value is assigned after registration and the item
        /// is saved at once. A null value throws before anything is changed.
        /// </summary>
        public static void AddCustomProperty(this Microsoft.Office.Interop.Outlook.MailItem mailItem, string keyName, object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            object obj = value;
            if (!(obj is int))
            {
                if (obj is string)
                {
                    mailItem.UserProperties.Add(keyName, Microsoft.Office.Interop.Outlook.OlUserPropertyType.olText, true, Microsoft.Office.Interop.Outlook.OlFormatText.olFormatTextText);
                }
            }
            else
            {
                mailItem.UserProperties.Add(keyName, Microsoft.Office.Interop.Outlook.OlUserPropertyType.olInteger, true, Microsoft.Office.Interop.Outlook.OlFormatInteger.olFormatIntegerPlain);
            }
            mailItem.UserProperties[keyName].Value = value;
            mailItem.Save();
        }

        public static string GetSmartmailId(this Microsoft.Office.Interop.Outlook.MailItem mailItem)
        {
            // When the indexer yields null for a missing property, the ?. returns null instead of
            // throwing.
            return mailItem.UserProperties["WM Smartmail ID"]?.Value.ToString();
        }

        public static string GetSmartmailClientId(this Microsoft.Office.Interop.Outlook.MailItem mailItem)
        {
            return mailItem.UserProperties["WM Smartmail Client ID"]?.Value.ToString();
        }

        /// <summary>
        /// Categories is one comma-separated string. An empty one is set to the category alone,
        /// otherwise ", " plus the category is appended, e.g. "Rot" becomes "Rot, Importiert mit WM
        /// Smartmail". The item is saved only when it changes, so repeat calls are no-ops. Errors
        /// are logged and rethrown.
        /// </summary>
        public static void AddImportedCategory(this Microsoft.Office.Interop.Outlook.MailItem mailItem)
        {
            try
            {
                CreateCategoryInOutlookIfNeeded();
                if (string.IsNullOrEmpty(mailItem.Categories))
                {
                    mailItem.Categories = SmartmailCategory;
                    mailItem.Save();
                }
                else if (!mailItem.Categories.Contains(SmartmailCategory))
                {
                    mailItem.Categories = mailItem.Categories + ", " + SmartmailCategory;
                    mailItem.Save();
                }
            }
            catch(Exception e)
            {
                DI.Resolve<ILogger>().Error(e, "Error adding imported category to MailItem.");
                throw;
            }
        }

        /// <summary>
        /// Errors here are logged but not rethrown, so AddImportedCategory still tags the item even
        /// when the session-level category could not be created. A new category is created blue.
        /// </summary>
        private static void CreateCategoryInOutlookIfNeeded()
        {
            try
            {
                Microsoft.Office.Interop.Outlook.Categories categories = Globals.ThisAddIn.Application.Session.Categories;
                Microsoft.Office.Interop.Outlook.Category existingCategory = Globals.ThisAddIn.Application.Session.Categories[SmartmailCategory];
                if (existingCategory == null)
                {
                    categories.Add(SmartmailCategory, Microsoft.Office.Interop.Outlook.OlCategoryColor.olCategoryColorBlue);
                }
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, "Error creating outlook category.");
            }
        }
    }
}
