using System.Linq;
using System.Reflection;
using Valrarix.Api.Interfaces;
using Valrarix.Api.Models.Authentication;
using Valrarix.Components.DependencyInjection;

namespace Valrarix.Api.TestHost
{
    /// <summary>
    /// Test-only host for the tests that run out of process (the add-in's, under Mono): grants the back end a
    /// licence with its own binding on DI.Kernel, as tests/Valrarix.Api.Tests does in-process, and then runs the
    /// back end's own entry point with the given arguments (e.g. --urls http://127.0.0.1:5081). The back end's
    /// code is unchanged.
    /// </summary>
    public static class TestHostProgram
    {
        public static void Main(string[] args)
        {
            DI.Kernel.Rebind<ILicenseInfo>().ToConstant(new LicenseInfo
            {
                LicensedWinMacsLawyerDossiers = true,
                LicensedWinMacsNotaryDossiers = true,
                LicensedInsoMacs = true,
                LicensedScanMacs = true,
                LicensedSmartMail = true,
                LicensedSmartMailMaxUsers = 10
            });
            // The back end's controllers are found through the application's name, which would be this host's.
            MethodInfo entryPoint = typeof(global::Program).Assembly.EntryPoint;
            entryPoint.Invoke(null, new object[] { args.Concat(new[] { "--applicationName", "Valrarix.Api" }).ToArray() });
        }
    }
}
