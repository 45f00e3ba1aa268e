/*
 * Reports overall success plus a separate open result for each of two target apps.
 */
using Valrarix.Aktenfinder.Enums;

namespace Valrarix.Aktenfinder.Models;

public class OpenDossierInAppResponse
{
    public bool IsSuccess { get; set; }
    public OpenDossierInAppResult WinMacsResult { get; set; }
    public OpenDossierInAppResult InsoMacsResult { get; set; }
}
