/*
 * Decides whether a user may take a place in their licence context's pool. Invalid contexts are
 * refused; otherwise the token cache reports whether the limit is reached. Only Smartmail reads a
 * limit from ILicenseInfo, so any other valid context passes maxUsers 0.
 */
using Valrarix.Api.Interfaces;
using Valrarix.Api.Types;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using Valrarix.GlobalConstants;

namespace Valrarix.Api.Authentification;

internal class LicensePoolValidator : ILicensePoolValidator
{
    public bool CheckLicensePool(User user)
    {
        if (ValidApplicationContexts.IsValid(user.LicenseContext))
        {
            var maxUsers = 0;
            var context = user.LicenseContext;
            var licenseInfo = DI.Resolve<ILicenseInfo>();
            if (context == ValidApplicationContexts.Smartmail)
            {
                maxUsers = licenseInfo.LicensedSmartMailMaxUsers;
            }

            var userTokenCache = DI.Resolve<IUserTokenCache>();
            return !userTokenCache.HasLicensePoolReachedLimit(context, maxUsers, user);

        }

        return false;
    }
}
