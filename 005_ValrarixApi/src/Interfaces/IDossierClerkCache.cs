using System.Collections.Generic;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Api.Interfaces
{
    /// <summary>
    /// Fills in the clerks of the given dossiers in place.
    /// </summary>
    internal interface IDossierClerkCache
    {
        /// <summary>
        /// Requests the dossier clerks cache to set the clerks for each given dossier.
        /// </summary>
        /// <param name="dossiers"></param>
        void SetDossierClerks(List<Dossier> dossiers);
    }
}
