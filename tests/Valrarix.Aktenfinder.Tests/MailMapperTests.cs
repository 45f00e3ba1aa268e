/*
 * Checks how Outlook mail items map into the add-in's mail model. The first test builds an
 * outgoing item with two recipients of different types and a PDF attachment. It then checks the
 * sender, the direction, the three recipient lists, the attachment and the folder layout. The
 * second test passes a null item in front of a valid one and expects only the valid one back.
 */
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Valrarix.Aktenfinder.Mail;
using Valrarix.Aktenfinder.Models;
using Valrarix.DataTransfer.Enums;
using Xunit;

namespace Valrarix.Aktenfinder.Tests
{
    public class MailMapperTests
    {
        [Fact]
        public void MapsAStandInMailWithRecipientsAndAttachments()
        {
            // Attachments.Add takes a file path, so a small file with a PDF header is written to
            // the temp folder first.
            var pdfPath = Path.Combine(Path.GetTempPath(), "Vollmacht.pdf");
            File.WriteAllText(pdfPath, "%PDF-1.4");
            var mailItem = new MailItem
            {
                Subject = "Akte 12/24",
                Body = "Anbei die Vollmacht.",
                BodyFormat = OlBodyFormat.olFormatPlain,
                SenderName = "Anna Adler",
                SenderEmailAddress = "anna@example.org"
            };
            mailItem.Recipients.Add("bernd@example.org");
            // Add returns the recipient, so its Type can be set in place. The first recipient
            // keeps its default type, which the assertions expect to find in Recipients.
            mailItem.Recipients.Add("carla@example.org").Type = (int)OlMailRecipientType.olCC;
            mailItem.Attachments.Add(pdfPath);

            var mail = MailMapper.MailItemsToModel(new[] { mailItem }, areOutgoingMails: true).Single();

            Assert.Equal("anna@example.org", mail.SenderAddress);
            Assert.Equal(MailDirection.Outgoing, mail.Direction);
            // To, CC and BCC each hold only their own type.
            Assert.Equal("bernd@example.org", mail.Recipients.Single().EmailAddress);
            Assert.Equal("carla@example.org", mail.CC.Single().EmailAddress);
            Assert.Empty(mail.BCC);
            var attachment = mail.RealAttachments.Single();
            // The file type must come out as PDF, and the attachment must point back to its mail
            // through the mail's own Id.
            Assert.Equal(("Vollmacht.pdf", "PDF", mail.Id), (attachment.FileName, attachment.FileType, attachment.EmailId));
            Assert.Equal("MSG", mail.MailAsFile.FileType);
            // The folder order is fixed: the mail saved as a file first, then the attachments.
            Assert.Equal(new[] { "E-Mail als Datei", "Anhänge" }, mail.Folders.Select(folder => folder.Name));
        }

        [Fact]
        public void SkipsAMailThatFailsToMapAndKeepsTheOthers()
        {
            var mailItem = new MailItem { Subject = "Akte 13/24", BodyFormat = OlBodyFormat.olFormatPlain, SenderEmailAddress = "anna@example.org" };

            // The null item cannot be mapped. It must be skipped without losing the valid item
            // after it.
            var mails = MailMapper.MailItemsToModel(new[] { null, mailItem });

            Assert.Equal("Akte 13/24", mails.Single().Subject);
        }
    }
}
