using Valrarix.DataTransfer.Enums;
using System;

namespace Valrarix.Api.Models.Mails
{
    /// <summary>
    /// Points to a historie plus entry in one of the dossier databases.
    /// </summary>
    public class HistoriePlusEntry
    {
        /// <summary>
        /// Address of the corresponding historie plus entry, in human readable form.
        /// </summary>
        /// <remarks>
        /// This is a unique (per dossier) identifier assigned by WIN-/MACS.
        /// Depending on the used DMS type and the dossier type, the ID might consist of differnet values.
        /// For example, a classic WM/WMT DMS ID looks like this: "12SB<C2345-E24-S7C200-1C28>"
        /// </remarks>
        public string Id { get; init; }
        /// <summary>
        /// Identifies the corresponding historie plus entry in the associated database.
        /// </summary>
        public Guid HistoriePlusAutoRel { get; init; }
        /// <summary>
        /// Identifies the dossier that the corresponding historie plus entry is associated with.
        /// </summary>
        public DossierType DossierType { get; init; }
        /// <summary>
        /// Identifies the dossier that the corresponding historie plus entry is associated with.
        /// </summary>
        /// <remarks>
        /// To identify the database from which the dossier was loaded, use the <see cref="DossierType"/> property.
        /// </remarks>
        public Guid DossierAutoRel { get; init; }
    }
}
