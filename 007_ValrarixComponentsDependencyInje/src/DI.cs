using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Ninject;
using Ninject.Syntax;

namespace Valrarix.Components.DependencyInjection
{
    /// <summary>
    ///     The Dependency Injection Wrapper to have a Ninject Kernel instance in the Application.
    /// </summary>
    public static class DI
    {
        /// <summary>
        ///     The Ninject Kernel.
        /// </summary>
        private static readonly StandardKernel DiKernel;

        /// <summary>
        ///     An object used for locks.
        /// </summary>
        private static readonly object LockObj;

        /// <summary>
        ///     Static contructor, creates the Kernel and Bootstraps it.
        /// </summary>
        static DI()
        {
            // The lock object is created before Bootstrap runs, because Bootstrap locks on it.
            DiKernel = new StandardKernel();
            LockObj = new object();
            Bootstrap();
        }

        /// <summary>
        ///     Gets the path of the directory where the DLLs are located.
        /// </summary>
        /// <returns>
        ///     The directory where the DLLs are located.
        /// </returns>
        private static string GetAssemblyLocation()
        {
            // CodeBase is a URI, so the path is rebuilt from it; UnescapeDataString restores
            // characters such as spaces, and the fragment keeps a '#' in the path.
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            string path = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path + uri.Fragment));

            // A URI host means the file lies on a network share, so the UNC prefix is put back.
            if (!string.IsNullOrEmpty(uri.Host))
            {
                path = @"\\" + uri.Host + path;
            }

            // Falls back to Location when the directory cannot be worked out from CodeBase.
            return path ?? Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        ///     Bootstraps the DI-Container.
        /// </summary>
        private static void Bootstrap()
        {
            string location = GetAssemblyLocation();

            List<string> assemblies = new List<string>();
            assemblies.AddRange(Directory.GetFiles(location ?? throw new InvalidOperationException("DI Bootstrap failed"), "Valrarix*.dll"));

            List<string> unitTests = new List<string>();

            foreach (string assembly in assemblies)
            {
                // The match ignores case and checks the whole path, so any folder named with
                // "unittest" marks every matched file as a test module.
                if (assembly.ToLower().Contains("unittest"))
                {
                    unitTests.Add(assembly);
                }
            }

            foreach (string unitTest in unitTests)
            {
                assemblies.Remove(unitTest);
            }

            // The same lock guards Resolve, so a service is never resolved while modules are still
            // loading.
            lock (LockObj)
            {
                DiKernel.Load(assemblies);
                // Unit-test modules load after the regular ones, so they can add to or override
                // bindings made by the regular modules.
                DiKernel.Load(unitTests);
            }
        }

        /// <summary>
        ///     Get the Ninject Kernel.
        /// </summary>
        public static StandardKernel Kernel => DiKernel;

        /// <summary>
        ///     Resolves an instance of type <typeparamref name="T" />.
        /// </summary>
        /// <typeparam name="T">The type to injected.</typeparam>
        /// <returns>The resolved instance.</returns>
        public static T Resolve<T>()
        {
            lock (LockObj)
            {
                return DiKernel.Get<T>();
            }
        }
    }
}
