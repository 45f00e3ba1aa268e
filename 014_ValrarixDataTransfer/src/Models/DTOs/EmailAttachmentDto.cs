/*
 * Carries one attachment of a mail import: its bytes and file type, the TIFF pages made for
 * ScanMACS, and the document and group ids.
 */
using System;
using System.Collections.Generic;
using Valrarix.DataTransfer.Enums;

namespace Valrarix.DataTransfer.Models.DTOs
{
    /// <summary>
    ///     A mail attachment to import, with its TIFF pages for ScanMACS.
    /// </summary>
    public class EmailAttachmentDto
    {
        public Guid Id { get; set; }

        public string FileName { get; set; }

        public string DisplayName { get; set; }

        public AttachmentFileType FileType { get; set; }

        public byte[] File { get; set; }

        public List<byte[]> TifFiles { get; set; }

        public bool UserChoseToKeepPasswordProtection { get; set; }

        public Guid DocumentId { get; set; }

        /// <summary>
        /// After CreateScanMacsImportIds this equals the GroupId of the mail it belongs to.
        /// </summary>
        public Guid GroupId { get; set; }
    }
}
