using System.Collections.Generic;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Api.Interfaces
{
    /// <summary>
    /// Filters dossier lists by the WmSafeGuard master access entries of a user.
    /// </summary>
    internal interface IWmSafeGuardMasterAccessRights
    {
        List<Dossier> ApplyWmSafeguardFilter(User user, List<Dossier> dossiers);
    }
}
