/*
 * Reports whether NUnit is loaded. The check runs once, when the type is first used, and looks for
 * an assembly whose name starts with nunit.framework, ignoring case.
 */
using System;
using System.Linq;

namespace Valrarix.Api.Util
{
    public static class UnitTestDetector
    {
        private static readonly bool IsUnitTestingEnv;

        static UnitTestDetector()
        {
            IsUnitTestingEnv =
                AppDomain.CurrentDomain.GetAssemblies().Any(a => a.FullName != null &&
                                                                 a.FullName.ToLowerInvariant().StartsWith("nunit.framework"));
        }

        public static bool IsUnitTest()
        {
            return IsUnitTestingEnv;
        }


    }
}
