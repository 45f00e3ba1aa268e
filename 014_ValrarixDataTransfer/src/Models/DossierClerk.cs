using System;

namespace Valrarix.DataTransfer.Models
{
    /// <summary>
    ///     A clerk assigned to a dossier; DossierType is the AktenArt number.
    /// </summary>
    public class DossierClerk
    {
        public Guid Id { get; set; }

        public Guid DossierId { get; set; }

        public int DossierType { get; set; }

        public string Name { get; set; }

        public bool IsMailboxRecipient { get; set; }
    }
}
