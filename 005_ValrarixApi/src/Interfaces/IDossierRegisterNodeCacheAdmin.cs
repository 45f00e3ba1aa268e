using Valrarix.DataTransfer.Models;

namespace Valrarix.Api.Interfaces
{
    /// <summary>
    /// The register nodes of the dossiers, refreshed as a whole or per changed dossier.
    /// </summary>
    internal interface IDossierRegisterNodeCacheAdmin : IBaseCacheAdmin<RegisterNode>, IUpdateDossierBasedCache
    {
    }
}
