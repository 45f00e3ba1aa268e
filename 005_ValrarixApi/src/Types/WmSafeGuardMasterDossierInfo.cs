using System;
using Valrarix.DataTransfer.Enums;

namespace Valrarix.Api.Types
{
    /// <summary>
    /// One WmSafeGuard master access entry of a user on a dossier (a row of the SafeGuardMasterCache).
    /// </summary>
    public record WmSafeGuardMasterDossierInfo(Guid Id, string UserName, DossierType DossierType, Guid DossierId, bool ReadOnly);
}
