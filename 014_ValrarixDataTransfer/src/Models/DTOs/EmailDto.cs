/*
 * Carries one mail for import: its header data, direction, the mail as a msg, PDF and TIFF pages,
 * its attachments, and the ScanMACS ids that AssignDto fills in.
 */
using System;
using System.Collections.Generic;
using Valrarix.DataTransfer.Enums;

namespace Valrarix.DataTransfer.Models.DTOs
{
    /// <summary>
    ///     A mail to import, with its files.
    /// </summary>
    public class EmailDto
    {
        public string Id { get; set; }

        public string MessageId { get; set; }

        public string Sender { get; set; }

        public string ToRecipients { get; set; }

        public string Recipient { get; set; }

        public string Subject { get; set; }

        public DateTime DateReceived { get; set; }

        public DateTime DateSent { get; set; }

        public DateTime DateImport { get; set; }

        /// <summary>
        /// In, Inbound and Incoming are the same value here, as are Out and Outgoing.
        /// </summary>
        public MailDirection Direction { get; set; }

        public string Event { get; set; }

        public bool DeleteAfterImport { get; set; }

        public bool ImportEmail { get; set; }

        public string EmailFileName { get; set; }

        public byte[] EmailMsgFile { get; set; }

        public string EmailMsgFileName { get; set; }

        public byte[] EmailPdfFile { get; set; }

        public List<byte[]> EmailTifFiles { get; set; }

        /// <summary>
        /// Starts as an empty list, so a mail without attachments needs no null check before it is
        /// iterated.
        /// </summary>
        public List<EmailAttachmentDto> Attachments { get; set; } = new List<EmailAttachmentDto>();

        /// <summary>
        /// Left empty until CreateScanMacsImportIds gives the mail a new id; GroupId is set at the
        /// same time and is then shared with every attachment.
        /// </summary>
        public Guid DocumentId { get; set; }

        public Guid GroupId { get; set; }
    }
}
