using System;

namespace Valrarix.Api.Types
{
    /// <summary>
    /// One WmSafeGuard access right of a user on a dossier (a row of the SafeGuardAccessRightCache).
    /// </summary>
    public record WmSafeGuardAccessRightDossierInfo(Guid Id, Guid UserId, int DossierType, Guid DossierId, Guid DossierRightId);
}
