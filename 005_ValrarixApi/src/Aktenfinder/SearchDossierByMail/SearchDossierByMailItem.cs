/*
 * Carries one dossier suggestion from a mail-address search: the dossier, the matched address, its
 * link type and a weighting.
 */
namespace Valrarix.Api.Aktenfinder.SearchDossierByMail
{
    using Valrarix.DataTransfer.Enums;
    using Valrarix.GlobalConstants;

    /// <summary>
    /// Repräsentiert einen Dossier-Vorschlag aus der Suche nach Mailadresse.
    /// </summary>
    internal record SearchDossierByMailItem(
        Guid Id,
        DossierType DossierType,
        Guid DossierId,
        string MailAddress,
        DossierMailTableLinkType LinkType,
        RelationWeighting Weighting)
    {
        /// <summary>
        /// Redeclared with a public setter so the weighting can change after creation, while other
        /// positional members stay init-only.
        /// </summary>
        public RelationWeighting Weighting { get; set; } = Weighting;
    }
}
