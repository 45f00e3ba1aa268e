using System;
using Valrarix.DataTransfer.Enums;

namespace Valrarix.DataTransfer.Models
{
    /// <summary>
    ///     A reference number another party gave a dossier; Type is the AZArt number.
    /// </summary>
    public class ExternalReferenceNumber
    {
        public Guid Id { get; set; }

        public DossierType DossierType { get; set; }

        public Guid DossierId { get; set; }

        public int Type { get; set; }

        public string ReferenceNumber { get; set; }
    }
}
