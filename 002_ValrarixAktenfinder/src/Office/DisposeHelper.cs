/*
 * Shuts down Word by closing the document first and then quitting the application. Either argument
 * may be null and is then skipped. Failures are logged and rethrown, and a garbage collection runs
 * in every case, even when closing failed.
 */
using System;
using WordApplication = Microsoft.Office.Interop.Word.Application;
using WordDocument = Microsoft.Office.Interop.Word.Document;
using NLog;
using Valrarix.Components.DependencyInjection;

namespace Valrarix.Aktenfinder.Office
{
    public static class DisposeHelper
    {
        public static void Dispose(WordApplication wordApplication, WordDocument wordDocument)
        {
            try
            {
                // Type.Missing leaves the optional COM arguments of Close and Quit at their Word
                // defaults.
                object missing = Type.Missing;
                wordDocument?.Close(ref missing, ref missing, ref missing);
                wordApplication?.Quit(ref missing, ref missing, ref missing);
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, "Error disposing word application and document.");
                throw;
            }
            finally
            {
                wordDocument = null;
                wordApplication = null;
                GC.Collect();
            }
        }
    }
}
