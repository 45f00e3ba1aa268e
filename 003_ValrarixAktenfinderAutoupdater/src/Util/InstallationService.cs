/*
 * Does the file work of an update. It takes the newest file in a per-user application-data folder
 * as the zip, empties the install folder except for backendconfig.json, extracts the zip into it,
 * deletes the zip and records a manifest path. Helper methods check for a named process in the
 * current session and start Outlook through the shell. Each step catches its own errors, prints
 * them, and reports failure as false or an empty string instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Valrarix.Aktenfinder.Autoupdater.Util
{
    public class InstallationService
    {
        public static string ManifestValue { get; private set; }

        private static readonly object FileLock = new object();
        private static readonly string AppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        /// <summary>
        /// Path.Combine gets one already concatenated string, so the separator comes from the
        /// literal.
        /// </summary>
        private static readonly string UpdateFileDir = Path.Combine(AppDataDir + @"\WM Smartmail\Files\AddinUpdate");
        public static bool ExtractFiles(string extractPath)
        {
            try
            {
                // The static lock makes ExtractFiles calls in this process run one at a time; it
                // does nothing about other processes.
                lock (FileLock)
                {
                    var zipFileNamePath = GetZipFileNamePath();
                    if (string.IsNullOrEmpty(zipFileNamePath))
                        return false;

                    Console.WriteLine("Lösche alte Dateien...");
                    // Only a top-level backendconfig.json is kept; one inside a subfolder goes
                    // with that folder. If deletion fails partway, earlier files are already gone
                    // and false is returned.
                    if (!DeleteAllFilesAndSubdirsInDir(new DirectoryInfo(extractPath), new List<string> { "backendconfig.json" }))
                        return false;

                    Console.WriteLine("Entpacke neue Dateien...");
                    // ExtractToDirectory throws if a target file already exists, so the folder
                    // must be emptied first. A backendconfig.json inside the zip would collide
                    // with the kept one and end in false.
                    ZipFile.ExtractToDirectory(zipFileNamePath, extractPath);

                    Console.WriteLine("Lösche zip-Datei...");
                    if (File.Exists(zipFileNamePath))
                        File.Delete(zipFileNamePath);

                    ManifestValue = GetManifestValue(extractPath);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("FEHLER | Fehler beim Hinterlegen der Dateien | " + ex.Message);
                return false;
            }

            return true;
        }

        public static bool IsProcessRunningSameSession(string processName)
        {
            int currentSessionId = Process.GetCurrentProcess().SessionId;
            return Process.GetProcessesByName(processName).Any(p => p.SessionId == currentSessionId);
        }

        public static void OpenOutlook()
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    FileName = "Outlook.exe",
                    UseShellExecute = true
                };

                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                Console.WriteLine("FEHLER | Fehler beim Starten von Outlook | " + ex.Message);
            }
        }

        public static string GetInstallDir()
        {
            // For example, base directory C:\App\Updater\ gives GetParent C:\App\Updater because
            // of the trailing separator, then Parent C:\App, then C:\App\Addin. If a parent is
            // missing, the null joins as empty and gives just \Addin.
            return Path.Combine(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory)?.Parent?.FullName + @"\Addin");
        }

        private static string GetZipFileNamePath()
        {
            try
            {
                var directory = new DirectoryInfo(UpdateFileDir);
                // Any file name or extension is accepted, and the latest write time wins. A
                // missing folder makes GetFiles throw, and an empty one makes First throw; both
                // end as the empty-string result.
                var newestFile = directory.GetFiles().OrderByDescending(f => f.LastWriteTime).First();
                return newestFile.FullName;
            }
            catch
            {
                Console.WriteLine("FEHLER | Fehler beim Entpacken der Dateien | Zip-Datei nicht gefunden");
                return string.Empty;
            }
        }

        private static string GetManifestValue(string manifestDir)
        {
            return @"file:///" + manifestDir + @"\Valrarix.Aktenfinder.vsto|vstolocal";
        }

        private static bool DeleteAllFilesAndSubdirsInDir(DirectoryInfo dirInfo, List<string> fileExceptions = null)
        {
            try
            {
                // List.Contains compares names case-sensitively, so a differently cased
                // backendconfig.json is deleted.
                foreach (FileInfo file in dirInfo.GetFiles())
                    if (fileExceptions == null || !fileExceptions.Contains(file.Name))
                        file.Delete();

                foreach (DirectoryInfo directory in dirInfo.GetDirectories())
                    directory.Delete(true);
            }
            catch (Exception ex)
            {
                Console.WriteLine("FEHLER | Fehler beim Löschen der Dateien | " + ex.Message);
                return false;
            }

            return true;
        }
    }
}
