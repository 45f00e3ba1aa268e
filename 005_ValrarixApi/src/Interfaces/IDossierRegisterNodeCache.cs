using System.Collections.Generic;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Api.Interfaces
{
    /// <summary>
    /// Fills in the register nodes of the given dossiers in place.
    /// </summary>
    public interface IDossierRegisterNodeCache
    {
        /// <summary>
        /// Requests the register nodes cache to set the register nodes for each given dossier.
        /// </summary>
        /// <param name="dossiers"></param>
        void SetRegisterNodes(List<Dossier> dossiers);
    }
}
