using Valrarix.Components.GlobalTypes;
using System;

namespace Valrarix.Api.Models.Mails
{
    /// <summary>
    /// Links an imported mail row to the historie plus entry it was filed under.
    /// </summary>
    public class MailImportInfo
    {
        /// <summary>
        /// Identifies the corresponding mail import info in the associated database.
        /// </summary>
        public Guid AutoRel { get; init; }
        /// <summary>
        /// Identifies the corresponding mail row in the associated database.
        /// Use this to connect the import info row with the corresponding mail row.
        /// </summary>
        public Guid MailItemAutoRel { get; init; }
        /// <summary>
        /// The date when the mail was imported, in UTC.
        /// </summary>
        public DateTime CreateDate { get; init; }
        /// <summary>
        /// The user who evokes the import of the mail.
        /// </summary>
        public string CreateUser { get; init; } = string.Empty;
        /// <summary>
        /// The specific RAG product that imported the mail.
        /// </summary>
        /// <remarks>
        /// Currently, this is always <see cref="RagProduct.WmSmartMail"/>.
        /// </remarks>
        public RagProduct RagProduct { get; init; }
        /// <summary>
        /// Identifies the corresponding historie plus entry that the mail is associated with.
        /// </summary>
        public Guid HistoriePlusAutoRel { get; init; }
    }
}
