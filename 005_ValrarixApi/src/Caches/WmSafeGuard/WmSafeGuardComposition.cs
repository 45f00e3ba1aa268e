/*
 * Filters a dossier list down to what a user may see under WmSafeGuard and initializes the two
 * caches behind that filter. The master access-right filter runs first, and then each remaining
 * dossier is checked on its own against the access-right cache.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Valrarix.Api.Helpers;
using Valrarix.Api.Interfaces;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.Components.DependencyInjection;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Api.Caches.WmSafeGuard;

internal class WmSafeGuardComposition : IWmSafeGuard, IWmSafeGuardCacheAdmin
{
    public List<Dossier> ApplyWmSafeguardFilter(User user, List<Dossier> dossiers)
    {
        // An empty list, or a user without the WmSafeGuard license, gets the input list back
        // unchanged and no cache is resolved.
        if (dossiers.Any() && user.LicensedWmSafeguard)
        {
            dossiers = RemoveLockedDossiers(dossiers, user);
        }

        return dossiers;
    }

    private static List<Dossier> RemoveLockedDossiers(List<Dossier> dossiers, User user)
    {
        var wmSafeGuardAccessRightsUser = DI.Resolve<IWmSafeGuardAccessRights>();
        var wmSafeGuardMasterDossierRightsUser = DI.Resolve<IWmSafeGuardMasterAccessRights>();
        var allowedDossiers = new List<Dossier>();
        dossiers = wmSafeGuardMasterDossierRightsUser.ApplyWmSafeguardFilter(user, dossiers);

        // The input order is kept; each dossier whose lawyer is not the user can cost up to two
        // cache queries.
        foreach (var dossier in dossiers)
        {
            if (wmSafeGuardAccessRightsUser.HasAccessToDossier(dossier, user))
            {
                allowedDossiers.Add(dossier);
            }
        }
        return allowedDossiers;
    }

    public void Init()
    {
        // Both caches initialize at the same time; Parallel.Invoke returns only after both finish
        // and rethrows their exceptions together as an AggregateException.
        Parallel.Invoke(() =>
        {
            DI.Resolve<IWmSafeGuardAccessRightCacheAdmin>().Init();
        },
        () =>
        {
            DI.Resolve<IWmSafeGuardMasterAccessCacheAdmin>().Init();
        });
    }
}
