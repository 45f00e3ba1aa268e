/*
 * Read-only view of the licensed products. Each product has a flag saying whether it is licensed,
 * and most also expose a version id. SmartMail also exposes a maximum user count, while ScanMacs
 * and WinMacs expose only the flag.
 */
namespace Valrarix.Api.Interfaces
{
    public interface ILicenseInfo
    {
        bool LicensedWinMacsLawyerDossiers { get; }
        int LicensedWinMacsLawyerDossiersVersionId { get; }

        bool LicensedWinMacsNotaryDossiers { get; }
        int LicensedWinMacsNotaryDossiersVersionId { get; }

        bool LicensedWmSafeguard { get; }
        int LicensedWmSafeguardVersionId { get; }

        bool LicensedInsoMacs { get; }
        int LicensedInsoMacsVersionId { get; }

        bool LicensedScanMacs { get; }

        bool LicensedSmartMail { get; }
        int LicensedSmartMailVersionId { get; }
        int LicensedSmartMailMaxUsers { get; }
        bool LicensedWinMacs { get; }
    }
}
