/*
 * Holds what the server needs to propose dossiers for one mail: its id, direction, addresses and
 * the reference numbers found in it.
 */
using System.Collections.Generic;
using Valrarix.DataTransfer.Enums;

namespace Valrarix.DataTransfer.Models.DTOs
{
    /// <summary>
    ///     What the server needs of a mail to propose dossiers for it.
    /// </summary>
    public class ProposeDto
    {
        public string MailId { get; set; }

        public MailDirection Direction { get; set; }

        public string SenderAddress { get; set; }

        /// <summary>
        /// Each list starts empty, so a mail with no CC or no reference numbers sends empty lists
        /// rather than null.
        /// </summary>
        public List<string> ToRecipientAddresses { get; set; } = new List<string>();

        public List<string> CCAddresses { get; set; } = new List<string>();

        public List<string> BCCAddresses { get; set; } = new List<string>();

        public List<string> ReferenceNumbers { get; set; } = new List<string>();

        public List<string> ExternalReferenceNumbers { get; set; } = new List<string>();
    }
}
