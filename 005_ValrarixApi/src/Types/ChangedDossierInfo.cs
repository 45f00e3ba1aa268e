using System;
using Valrarix.Api.Helpers;
using Valrarix.DataTransfer.Enums;

namespace Valrarix.Api.Types
{
    /// <summary>
    /// A dossier that changed within a refresh window; equal by value, so sets collapse duplicates.
    /// </summary>
    public record ChangedDossierInfo(Guid DossierId, DossierType DossierType, CacheUpdateOperation Operation);
}
