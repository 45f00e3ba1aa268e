/*
 * Supplies update packages for the add-in and the autoupdater. The latest version is read from the
 * "LatestVersion" key of the "Addin" or "Autoupdater" section in appsettings.json. The package
 * bytes come from the newest file in the matching bin directory. No state is kept, so the
 * configuration and the directory are read again on every call.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Valrarix.Api.Util;
using Valrarix.Aktenfinder.Tools;

namespace Valrarix.Api.Aktenfinder.Helpers
{
    public class UpdateHelper
    {
        public Version GetLatestAddinVersion()
        {
            var config = new ConfigurationBuilder()
                .AddJsonFile("appsettings.json")
                .Build();

            var latestVersionString = config.GetSection("Addin")["LatestVersion"];
            // Version throws if the key is missing (null) or is not a version string such as
            // "2.1.0".
            return new Version(latestVersionString);
        }

        public byte[] GetAddinInstallationZipFile()
        {
            var d = new DirectoryInfo(PathHelper.GetBinDirAddin());
            // Takes the most recently written file, whatever its name. First throws
            // InvalidOperationException when the directory holds no files.
            var fileToExpose = d.GetFiles().OrderByDescending(f => f.LastWriteTime).First();

            return FileHelper.CreateByteArrayForFile(fileToExpose.FullName);
        }

        public string GetAddinZipFileName()
        {
            var latestVersion = GetLatestAddinVersion();
            // The name comes from configuration alone, for example "2.1.0.zip", and not from the
            // file that is served.
            return latestVersion?.ToString() + ".zip";
        }


        public Version GetLatestAutoupdaterVersion()
        {
            var config = new ConfigurationBuilder()
                .AddJsonFile("appsettings.json")
                .Build();

            var latestVersionString = config.GetSection("Autoupdater")["LatestVersion"];
            return new Version(latestVersionString);
        }

        public byte[] GetAutoupdaterInstallationZipFile()
        {
            var d = new DirectoryInfo(PathHelper.GetBinDirAutoupdater());
            var fileToExpose = d.GetFiles().OrderByDescending(f => f.LastWriteTime).First();

            return FileHelper.CreateByteArrayForFile(fileToExpose.FullName);
        }

        public string GetAutoupdaterZipFileName()
        {
            var latestVersion = GetLatestAutoupdaterVersion();
            return latestVersion?.ToString() + ".zip";
        }
    }
}
