/*
 * Runs the built autoupdater as a separate Mono process against a throwaway installation and
 * update folder. By exit code, output and files, it checks two cases: the updater installs the
 * newest update zip over the old add-in files, or, when there is no zip, it fails without touching
 * them. Each test gets its own folder tree from the constructor, removed again in Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace Valrarix.Aktenfinder.Autoupdater.Tests
{
    // Runs the built Autoupdater.exe under Mono in a temporary folder:
    // <temp>/WM Smartmail/bin/<exe>  ->  installation folder <temp>/WM Smartmail/Addin
    // HOME/XDG_CONFIG_HOME -> <temp>/home  ->  ApplicationData = <temp>/home/.config
    public class AutoupdaterTests : IDisposable
    {
        private const string ExeName = "Valrarix.Aktenfinder.Autoupdater.exe";

        private readonly string _root = Path.Combine(Path.GetTempPath(), "autoupdater-" + Guid.NewGuid().ToString("N"));
        private readonly string _installDir;
        private readonly string _updateDir;

        public AutoupdaterTests()
        {
            var binDir = Path.Combine(_root, "WM Smartmail", "bin");
            Directory.CreateDirectory(binDir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ExeName), Path.Combine(binDir, ExeName));

            _installDir = Path.Combine(_root, "WM Smartmail", "Addin");
            // The old installation: a main DLL, a satellite resources DLL in de and a backend
            // config that an update has to keep.
            Directory.CreateDirectory(Path.Combine(_installDir, "de"));
            File.WriteAllText(Path.Combine(_installDir, "Valrarix.Aktenfinder.dll"), "alt");
            File.WriteAllText(Path.Combine(_installDir, "de", "Valrarix.Aktenfinder.resources.dll"), "alt");
            File.WriteAllText(Path.Combine(_installDir, "backendconfig.json"), "{\"Address\":\"localhost\",\"Port\":5000,\"Encrypted\":false}");

            // The folder under ApplicationData where the autoupdater looks for update zips, once
            // HOME and XDG_CONFIG_HOME in RunAutoupdater point there.
            _updateDir = Path.Combine(_root, "home", ".config", "WM Smartmail", "Files", "AddinUpdate");
            Directory.CreateDirectory(_updateDir);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        [Fact]
        public void Run_InstallsNewestZip_KeepsBackendConfig_DeletesZip()
        {
            // The newest zip is the one with the later last write time, one day against two days
            // old; it also carries the higher version in its name.
            var older = CreateZip("1.0.0.0.zip", "1.0", DateTime.Now.AddDays(-2));
            var newer = CreateZip("1.1.0.0.zip", "1.1", DateTime.Now.AddDays(-1));

            var (exitCode, output) = RunAutoupdater();

            Assert.Equal(0, exitCode);
            Assert.Contains("WM Smartmail wurde erfolgreich aktualisiert.", output);
            // The run ends with exit code 0 and the success message even though starting Outlook
            // is reported as failed.
            Assert.Contains("FEHLER | Fehler beim Starten von Outlook", output);
            Assert.Equal("1.1", File.ReadAllText(Path.Combine(_installDir, "Valrarix.Aktenfinder.vsto")));
            Assert.Equal("1.1", File.ReadAllText(Path.Combine(_installDir, "bin", "Valrarix.Aktenfinder.dll")));
            // The update replaces the old files: the DLL at the top and the de folder are gone,
            // while backendconfig.json keeps its content.
            Assert.False(File.Exists(Path.Combine(_installDir, "Valrarix.Aktenfinder.dll")));
            Assert.False(Directory.Exists(Path.Combine(_installDir, "de")));
            Assert.Contains("localhost", File.ReadAllText(Path.Combine(_installDir, "backendconfig.json")));
            // Only the installed zip is deleted; the older one stays.
            Assert.False(File.Exists(newer));
            Assert.True(File.Exists(older));
        }

        [Fact]
        public void Run_WithoutZip_LeavesInstallDirAndFails()
        {
            var (exitCode, output) = RunAutoupdater();

            Assert.Equal(1, exitCode);
            Assert.Contains("Zip-Datei nicht gefunden", output);
            Assert.Equal("alt", File.ReadAllText(Path.Combine(_installDir, "Valrarix.Aktenfinder.dll")));
        }

        private string CreateZip(string name, string content, DateTime lastWriteTime)
        {
            var path = Path.Combine(_updateDir, name);
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (var entry in new[] { "Valrarix.Aktenfinder.vsto", "bin/Valrarix.Aktenfinder.dll" })
                    using (var writer = new StreamWriter(zip.CreateEntry(entry).Open()))
                        writer.Write(content);
            }
            // Set after the archive is disposed, since writing the zip on dispose would otherwise
            // give it the current time.
            File.SetLastWriteTime(path, lastWriteTime);
            return path;
        }

        private (int, string) RunAutoupdater()
        {
            var startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(_root, "WM Smartmail", "bin", ExeName) + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // MONO_IOMAP=all lets Mono map Windows-style paths, with backslashes and in any letter
            // case, onto this file system.
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            startInfo.EnvironmentVariables["HOME"] = Path.Combine(_root, "home");
            startInfo.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(_root, "home", ".config");

            using (var process = Process.Start(startInfo))
            {
                // No user at the terminal: Console.ReadKey ends at the end of the input
                process.StandardInput.Close();
                // Standard error is read concurrently while standard output is read to the end, so
                // neither full pipe can block the process; both are joined for the asserts.
                var stderr = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                // Sixty seconds at most; a hanging process fails the test here.
                Assert.True(process.WaitForExit(60000), "the autoupdater does not end");
                return (process.ExitCode, output + stderr.Result);
            }
        }
    }
}
