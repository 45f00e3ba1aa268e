/*
 * Checks the command lines that the configured apps receive when imported dossiers are opened.
 * Each target executable is a shell script written by Script. The script saves its arguments to a
 * .args file beside itself, and Recorded polls for that file. The first test logs in to the shared
 * back end and expects one process per app, each with its own dossier, with the password argument
 * coming from that login. The second test keeps a program running under the first app's name, so
 * the client calls the DDE caller instead, and that caller's exit code of 4 must come back as
 * Timeout. The collection attribute keeps these tests from running in parallel with
 * BackendJobsTests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.Properties;
using Valrarix.Aktenfinder.Util;
using Valrarix.DataTransfer.Enums;
using Valrarix.DataTransfer.Models;
using Xunit;

namespace Valrarix.Aktenfinder.Tests
{
    /// <summary>
    /// Open in app below the transfer dialog: WinMACS, InsoMACS and the DdeCaller beside the add-in are scripts that
    /// record their arguments, one per line.
    /// </summary>
    [Collection(nameof(BackendJobsTests))]
    public sealed class OpenInAppTests : IClassFixture<RunningBackend>, IDisposable
    {
        // Base64 of RunningBackend.Password, the user's password as the back end hands it out.
        private const string PasswordArgument = "PB=Z2VoZWlt";

        /// <summary>
        /// IClassFixture gives every test in this class the same back end instance.
        /// </summary>
        private readonly RunningBackend _backend;
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own random directory,
        /// which Dispose deletes.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// This is the path the add-in uses for its caller executable. The second test writes a
        /// script there, and Dispose removes that script's whole directory.
        /// </summary>
        private readonly string _ddeCaller = DirectoryHelper.GetDdeCallerExePath();

        public OpenInAppTests(RunningBackend backend)
        {
            _backend = backend;
            Directory.CreateDirectory(_dir);
        }

        [Fact]
        public async Task StartsWinMacsAndInsoMacsWithTheirDossiersAndTheUsersPasswordFromTheBackend()
        {
            await _backend.LogIn();
            // The scripts exit with 0, and their paths go into the settings that are handed to the
            // DdeService constructor below.
            Settings.Default.WinMacsExePath = Script(Path.Combine(_dir, "WinMACS.exe"), 0);
            Settings.Default.InsoMacsExePath = Script(Path.Combine(_dir, "InsoMACS.exe"), 0);
            var dossiers = new List<Dossier>
            {
                new Dossier { Type = DossierType.Hauptakte, ReferenceNumber = RunningBackend.LawyerReferenceNumber },
                new Dossier { Type = DossierType.Insolvenzakte, ReferenceNumber = "IN 5/26" }
            };

            // As the transfer dialog does after an import, with OpenInApp set to always.
            var result = await new DdeService(Settings.Default.WinMacsExePath, Settings.Default.InsoMacsExePath).OpenDossierInApp(dossiers);

            Assert.True(result.IsSuccess);
            // Argument order is checked exactly. Each app must get only its own dossier: the main
            // dossier goes to the first app and the insolvency dossier to the second, both with an
            // empty notary prefix.
            Assert.Equal(new[] { "U=" + RunningBackend.User, PasswordArgument, "M=SHOWAKTENHISTORIE", "AKTENART=0", "REGNR=" + RunningBackend.LawyerReferenceNumber, "NotaryPrefix=", "SenderApp=WMSmartmail", "APPLICATION=WMSmartmail" },
                Recorded(Settings.Default.WinMacsExePath));
            Assert.Equal(new[] { "U=" + RunningBackend.User, PasswordArgument, "M=SHOWAKTENHISTORIE", "AKTENART=2", "REGNR=IN 5/26", "NotaryPrefix=", "SenderApp=WMSmartmail", "APPLICATION=WMSmartmail" },
                Recorded(Settings.Default.InsoMacsExePath));
        }

        [Fact]
        public void CallsTheDdeCallerWhenWinMacsRunsAndMapsItsExitCode()
        {
            // A running WinMACS: a program of that name in this session.
            var winMacs = Path.Combine(_dir, "WinMACS.exe");
            // /bin/sleep is copied under the app's file name and started with 60 as seconds, so a
            // process of that name exists while OpenDossiers runs.
            File.Copy("/bin/sleep", winMacs);
            // The caller script exits with 4, which the assertion below expects to be reported as
            // Timeout for the first app.
            Script(_ddeCaller, 4);
            OpenDossierInAppResponse result;
            using (var running = Process.Start(winMacs, "60"))
            {
                result = new DdeDossierClient(winMacs, Path.Combine(_dir, "InsoMACS.exe")).OpenDossiers(RunningBackend.User, RunningBackend.Password, new List<Dossier>
                {
                    new Dossier { Type = DossierType.Hauptakte, ReferenceNumber = RunningBackend.LawyerReferenceNumber },
                    new Dossier { Type = DossierType.KarteiMitHA, ReferenceNumber = "12/26", NotaryPrefix = "N" }
                });
                // The sleeping process is killed and waited for inside the using block, so it does
                // not outlive the test.
                running.Kill();
                running.WaitForExit();
            }

            // Both dossiers go to the first app, so the second app reports NoDossiers, and the
            // overall IsSuccess is false.
            Assert.Equal((OpenDossierInAppResult.Timeout, OpenDossierInAppResult.NoDossiers, false), (result.WinMacsResult, result.InsoMacsResult, result.IsSuccess));
            // With the caller, all dossiers go in one call. Types are joined as A=0,1, reference
            // numbers as R= and notary prefixes as NP=, each list in the same order. An empty
            // prefix is kept as an empty slot before the comma.
            Assert.Equal(new[] { "SHOWAKTENHISTORIE", "SenderApp=WMSmartmail", "U=" + RunningBackend.User, PasswordArgument, "A=0,1", "R=" + RunningBackend.LawyerReferenceNumber + ",12/26", "NP=,N" },
                Recorded(_ddeCaller));
        }

        public void Dispose()
        {
            // This deletes the test's scripts. The caller's directory is also removed whenever the
            // caller file exists.
            Directory.Delete(_dir, true);
            if (File.Exists(_ddeCaller))
            {
                Directory.Delete(Path.GetDirectoryName(_ddeCaller), true);
            }
        }

        /// <summary>An executable script that records its arguments beside itself and exits with the code given.</summary>
        private static string Script(string path, int exitCode)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // $0 is the script's own path, so the arguments end up in path.args, one per line. The
            // script writes to .tmp first and then renames it with mv, so Recorded never reads a
            // half-written file.
            File.WriteAllText(path, $"#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$0.tmp\" && mv \"$0.tmp\" \"$0.args\"\nexit {exitCode}\n");
            // chmod runs as a separate process and is waited for, so the script is executable
            // before anything starts it.
            Process.Start("chmod", $"+x \"{path}\"").WaitForExit();
            return path;
        }

        /// <summary>The arguments a script recorded; a started program runs on its own, so it is waited for.</summary>
        private static string[] Recorded(string script)
        {
            var file = script + ".args";
            // Polls up to 100 times at 100 ms, about ten seconds in all. If the file still does
            // not exist after that, ReadAllLines throws and the test fails.
            for (var i = 0; i < 100 && !File.Exists(file); i++)
            {
                Thread.Sleep(100);
            }
            return File.ReadAllLines(file);
        }
    }
}
