/*
 * Holds license flags per product that the caller sets, next to fixed version ids that cannot be
 * assigned.
 */
using Valrarix.Api.Interfaces;

namespace Valrarix.Api.Models.Authentication;

public class LicenseInfo : ILicenseInfo
{
    public bool LicensedWinMacsLawyerDossiers { get; set; }

    public int LicensedWinMacsLawyerDossiersVersionId => 1;

    public bool LicensedWinMacsNotaryDossiers { get; set; }
    public int LicensedWinMacsNotaryDossiersVersionId => 2;

    public bool LicensedWmSafeguard { get; set; }
    public int LicensedWmSafeguardVersionId => 15;
    
    public bool LicensedInsoMacs { get; set; }    
    public int LicensedInsoMacsVersionId => 1;
    
    public bool LicensedScanMacs { get; set; }
    
    public bool LicensedSmartMail { get; set; }
    public int LicensedSmartMailVersionId => 1;
    public int LicensedSmartMailMaxUsers { get; set; }

    /// <summary>
    /// Derived only from the lawyer and notary dossier flags, so it is true when either one is set.
    /// </summary>
    public bool LicensedWinMacs => LicensedWinMacsLawyerDossiers || LicensedWinMacsNotaryDossiers;
}
