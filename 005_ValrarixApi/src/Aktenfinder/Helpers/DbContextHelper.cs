/*
 * Chooses and caches the database product context for the process. The first call checks the
 * licenses and the installed contexts, preferring WinMacs over InsoMacs, and later calls return
 * the cached choice.
 */
using Valrarix.Api.Interfaces;
using Valrarix.Api.Util;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using NLog;

namespace Valrarix.Api.Aktenfinder.Helpers;

internal static class DbContextHelper
{
    /// <summary>
    /// Once this is set, GetDefaultContext skips the license check entirely.
    /// </summary>
    internal static RagProduct? Product = null;
        
    public static RagProduct GetDefaultContext()
    {
        if (Product == null)
        {
            using var ragDataAccess = DI.Resolve<IRagDataAccess>();
            var licenseInfo = DI.Resolve<ILicenseInfo>();

            if (licenseInfo.LicensedWinMacs && ragDataAccess.ContextExists(RagProduct.WinMacs))
            {
                Product = RagProduct.WinMacs;
            }
            else if (licenseInfo.LicensedInsoMacs && ragDataAccess.ContextExists(RagProduct.InsoMacs))
            {
                Product = RagProduct.InsoMacs;
            }
            else
            {
                // Reached when neither product is both licensed and present as a context. Product
                // stays null, so the next call checks again.
                throw new InvalidOperationException("Invalid license constellation: no main product licensed or installed.");
            }

            DI.Resolve<NLog.ILogger>().Info($"Default database context is: {Product}");
        }
        return (RagProduct)Product;
    }

    public static RagProduct GetContext(RagProduct product)
    {
        // Outside unit tests the argument is ignored and the default context is used; only under
        // test is the requested product returned.
        if (!UnitTestDetector.IsUnitTest())
        {
            return GetDefaultContext();
        }
        
        return product;
    }
}
