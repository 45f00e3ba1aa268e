using NLog;
using System;
using System.IO;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.TiffLib;

namespace Valrarix.Api.Util
{
    /// <summary>
    /// Performs operations on TIFF files, such as splitting a multi page TIFF file.
    /// </summary>
    public class TiffHelper
    {
        /// <summary>
        /// Splits a multi page TIFF file into single page TIFF files and saves them to SinglePageTiffDir.
        /// </summary>
        /// <param name="fileName">Path and file name</param>
        /// <returns>Returns true if file was processed with no errors</returns>
        public static bool SplitMultipageTiff(string fileName)
        {
            // Any failure, including a missing FileDir setting, is logged and reported as false
            // rather than thrown.
            try
            {
                string splitTiffPath = PathHelper.GetSinglePageTiffDir();
                // The folder is created again because it may have been deleted since startup;
                // CreateDirectory does nothing if the folder already exists.
                Directory.CreateDirectory(splitTiffPath);
                SplitMultipageTiffToDirectory(fileName, splitTiffPath);
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Splits a multi page TIFF file into single page TIFF files and saves them to targetDirectory.
        /// </summary>
        /// <param name="fileName">Path and file name</param>
        /// <param name="targetDirectory"></param>
        public static void SplitMultipageTiffToDirectory(string fileName, string targetDirectory)
        {
            // Output file names and overwrite behaviour depend on TiffFile.Split; this method only
            // chooses the target folder.
            TiffFile tiffFile = new(fileName);
            tiffFile.Split(targetDirectory);
        }
    }
}
