/*
 * Holds a user Guid and an optional date of the last checked mail.
 */
using System;

namespace Valrarix.Api.Models.Mails
{
    public class MailImportHistory
    {
        public Guid UserId { get; set; }
        public DateTime? LastCheckedMailDate { get; set; }
    }
}
