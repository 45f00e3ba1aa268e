/*
 * Maps each mail-link type to a relation weighting by its membership in three fixed sets, which
 * the static constructor fills once. WeightingFor checks Highest, then Moderate, then Lower, and
 * gives Lowest to any type found in none of them. The sets are only read after initialization.
 */
using Valrarix.GlobalConstants;

namespace Valrarix.Api.Aktenfinder.SearchDossierByMail;

internal static class SearchDossierByMailUtils
{
    /// <summary>
    /// No type is placed in two sets, so the check order in WeightingFor matters only if one is
    /// ever added to more than one; the first set checked then wins.
    /// </summary>
    private static readonly HashSet<DossierMailTableLinkType> LowerWeightings;
    private static readonly HashSet<DossierMailTableLinkType> ModerateWeightings;
    private static readonly HashSet<DossierMailTableLinkType> HighestWeightings;

    /// <summary>
    /// The readonly sets are created here before InitWeigthings fills them. The runtime runs this
    /// once, before WeightingFor is first used.
    /// </summary>
    static SearchDossierByMailUtils()
    {
        LowerWeightings = [];
        ModerateWeightings = [];
        HighestWeightings = [];
        
        InitWeigthings();
    }
    
    /// <summary>
    /// Unsuffixed and '3' history, free-import and deleted-dossier types go to Lower. Their '2' and
    /// '4' forms, plus the Untagged types, go to Highest. Incoming mail, Postausgang, the free
    /// export, the MailLFile exports and the unsuffixed MailLFileImport go to Moderate.
    /// </summary>
    private static void InitWeigthings()
    {
        LowerWeightings.Add(DossierMailTableLinkType.History);
        LowerWeightings.Add(DossierMailTableLinkType.HistoryZw);
        LowerWeightings.Add(DossierMailTableLinkType.NotaryDiaryHistory);
        LowerWeightings.Add(DossierMailTableLinkType.FreeMailImport);
        LowerWeightings.Add(DossierMailTableLinkType.DeletedDossiersHistory);
        LowerWeightings.Add(DossierMailTableLinkType.DeletedDossiersHistoryZw);
        LowerWeightings.Add(DossierMailTableLinkType.DeletedDossiersHistoryNo);
        ModerateWeightings.Add(DossierMailTableLinkType.Incomingmail);
        ModerateWeightings.Add(DossierMailTableLinkType.MailLFileImport);
        ModerateWeightings.Add(DossierMailTableLinkType.FreeMailExport);

        HighestWeightings.Add(DossierMailTableLinkType.History2);
        HighestWeightings.Add(DossierMailTableLinkType.HistoryZw2);
        HighestWeightings.Add(DossierMailTableLinkType.NotaryDiaryHistory2);
        HighestWeightings.Add(DossierMailTableLinkType.MailLFileImport2);
        HighestWeightings.Add(DossierMailTableLinkType.FreeMailImport2);
        HighestWeightings.Add(DossierMailTableLinkType.DeletedDossiersHistory2);
        HighestWeightings.Add(DossierMailTableLinkType.DeletedDossiersHistoryZw2);
        HighestWeightings.Add(DossierMailTableLinkType.Untagged);
        HighestWeightings.Add(DossierMailTableLinkType.Untagged);
        HighestWeightings.Add(DossierMailTableLinkType.UntaggedZw);
        HighestWeightings.Add(DossierMailTableLinkType.UntaggedNo);
        HighestWeightings.Add(DossierMailTableLinkType.UntaggedShare);
        ModerateWeightings.Add(DossierMailTableLinkType.Postausgang);
        ModerateWeightings.Add(DossierMailTableLinkType.MailLFileExport);

        LowerWeightings.Add(DossierMailTableLinkType.History3);
        LowerWeightings.Add(DossierMailTableLinkType.HistoryZw3);
        LowerWeightings.Add(DossierMailTableLinkType.HistoryNo3);
        LowerWeightings.Add(DossierMailTableLinkType.HistoryShare3);
        LowerWeightings.Add(DossierMailTableLinkType.NotaryDiaryHistory3);
        LowerWeightings.Add(DossierMailTableLinkType.MailLFileImport3);
        LowerWeightings.Add(DossierMailTableLinkType.FreeMailImport3);
        LowerWeightings.Add(DossierMailTableLinkType.FreeMailImportZw3);
        LowerWeightings.Add(DossierMailTableLinkType.DeletedDossiersHistory3);
        LowerWeightings.Add(DossierMailTableLinkType.DeletedDossiersHistoryZw3);
        LowerWeightings.Add(DossierMailTableLinkType.DeletedDossiersHistoryNo3);
        ModerateWeightings.Add(DossierMailTableLinkType.Incomingmail2);
        ModerateWeightings.Add(DossierMailTableLinkType.MailLFileExport2);
        
        HighestWeightings.Add(DossierMailTableLinkType.History4);
        HighestWeightings.Add(DossierMailTableLinkType.HistoryZw4);
        HighestWeightings.Add(DossierMailTableLinkType.NotaryDiaryHistory4);
        HighestWeightings.Add(DossierMailTableLinkType.MailLFileImport4);
        HighestWeightings.Add(DossierMailTableLinkType.FreeMailImport4);
        HighestWeightings.Add(DossierMailTableLinkType.DeletedDossiersHistory4);
        HighestWeightings.Add(DossierMailTableLinkType.DeletedDossiersHistoryZw4);

    }

    /// <summary>
    /// For example, History2 returns Highest, Postausgang returns Moderate, History3 returns Lower,
    /// and any type not added in InitWeigthings returns Lowest.
    /// </summary>
    public static RelationWeighting WeightingFor(DossierMailTableLinkType linkType)
    {
        if (HighestWeightings.Contains(linkType))
        {
            return RelationWeighting.Highest;
        }

        if (ModerateWeightings.Contains(linkType))
        {
            return RelationWeighting.Moderate;
        }

        if (LowerWeightings.Contains(linkType))
        {
            return RelationWeighting.Lower;
        }

        return RelationWeighting.Lowest;
    }
}
