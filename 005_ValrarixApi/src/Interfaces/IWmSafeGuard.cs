using System.Collections.Generic;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Api.Interfaces
{
    /// <summary>
    /// Restricts dossier lists to the ones the user may see under WmSafeGuard.
    /// </summary>
    internal interface IWmSafeGuard
    {
        /// <summary>
        /// Applies the WmSafeGuard filter for the given user and his rights profile(s) to the given dossier records.
        /// </summary>
        /// <param name="user"></param>
        /// <param name="dossiers"></param>
        /// <returns></returns>
        List<Dossier> ApplyWmSafeguardFilter(User user, List<Dossier> dossiers);
    }
}
