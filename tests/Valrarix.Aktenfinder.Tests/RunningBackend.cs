/*
 * Starts a live back end for the tests and points the add-in at it. The constructor first resets
 * the test database through psql and inserts one user with rights and one lawyer dossier. It then
 * writes a random add-in update file, starts the test host on a free port and waits for its health
 * endpoint. Only after that does it move the add-in's user folders to a temp directory and write
 * the encryption files and the backend config there. Dispose undoes these steps: it stops the
 * host, deletes the update file, clears the login state and settings, restores the environment and
 * removes the temp directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.Properties;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Aktenfinder.Util;
using Valrarix.Aktenfinder.Views.Login;
using Xunit;

namespace Valrarix.Aktenfinder.Tests
{
    /// <summary>
    /// The back end (005) in a process of its own, started through tests/Valrarix.Api.TestHost, which grants it a
    /// licence, against a PostgreSQL database of these tests (the database stand-in's schema, filled by the tests
    /// before the start, as the back end's caches load at start). The add-in's user folder is a temporary
    /// directory with the encryption files the add-in makes at start and its backendconfig.json pointing at
    /// the back end.
    /// </summary>
    public sealed class RunningBackend : IDisposable
    {
        public const string Database = "nexusdb_addin";
        public const string User = "ADDIN";
        public const string Password = "geheim";
        /// <summary>
        /// The dossier inserted by the constructor uses this id and this reference number, so the
        /// tests can look it up by either.
        /// </summary>
        public const string LawyerDossierId = "6f1c2b9e-7d0a-4c4e-9a51-2b8d1e6f3a10";
        public const string LawyerReferenceNumber = "731/26";

        /// <summary>
        /// AddUser inserts each of these GUIDs as one rights row for the test user.
        /// </summary>
        private static readonly string[] Rights =
        {
            "E7B4AAA5-B3E8-47B7-99C6-FC8BBC2218D1", // SmartMail
            "E562D539-4768-49CE-881D-4F1E7B5A2F3F", // ModifyRenameTerms
            "8B50D014-BB2A-45D8-B1C8-CB4400B36B83" // Lawyer dossiers
        };

        /// <summary>
        /// One temp folder serves as both the XDG config home and the data home.
        /// </summary>
        private readonly string _configHome = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// The previous values are read when the object is built, so Dispose can restore them.
        /// Setting a null back removes a variable that was unset before.
        /// </summary>
        private readonly string _previousConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly string _previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly Process _host;
        /// <summary>
        /// Lines are added from the process event handlers on other threads, so every access to
        /// this list takes a lock on it.
        /// </summary>
        private readonly List<string> _hostOutput = new List<string>();

        public RunningBackend()
        {
            // FindRoot walks up from the test binaries to the folder that holds Backend.sln.
            Root = FindRoot();
            // The setup script gets empty input. A nonzero exit throws from Run and fails the
            // fixture.
            Run(Path.Combine(Root, "stubs", "NexusDB.ADOProvider", "setup-postgres.sh"), "");
            // Empties every table in the four listed schemas, so each run starts with only the
            // rows this constructor inserts.
            Sql("DO $$ DECLARE t record; BEGIN FOR t IN SELECT schemaname, tablename FROM pg_tables WHERE schemaname IN ('winmacs', 'insomacs', 'ragshared', 'scanmacs') LOOP EXECUTE 'TRUNCATE ' || quote_ident(t.schemaname) || '.' || quote_ident(t.tablename); END LOOP; END $$;");
            AddUser();
            // :'id' and :'nr' are psql variables bound by Sql, so the second row links back to the
            // dossier through the same id.
            Sql("INSERT INTO winmacs.Akten (AutoRel, RegNr, Sache, wegen, SBRA, SBintern, StatusKz, LastChangeDate) VALUES (:'id', :'nr', 'Adler ./. Berger', 'Kauf', 'RA', 'SB', 0, now());" +
                "INSERT INTO winmacs.UnteraktenMandanten (Aktenlink, Email, LastChangeDate) VALUES (:'id', 'bernd.berger@example.org', now());",
                ("id", LawyerDossierId), ("nr", LawyerReferenceNumber));

            // The add-in update the back end hands out.
            HostDir = Path.Combine(Root, "tests", "Valrarix.Api.TestHost", "bin", new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net10.0");
            // The host folder is found through the name of the test output folder's parent, so the
            // host and the tests must be built into matching folder names.
            AddinUpdateFile = Path.Combine(HostDir, "updates", "addin", "addin-tests.zip");
            // A new GUID's 16 bytes make the update file's content different on every run.
            File.WriteAllBytes(AddinUpdateFile, Guid.NewGuid().ToByteArray());

            // The same port is used in --urls and in the backend config written below.
            var port = FreePort();
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(HostDir, "Valrarix.Api.TestHost.dll")}\" --urls http://127.0.0.1:{port}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // Both the host and Run pass the test database's name in NEXUSDB_PGDATABASE.
            start.EnvironmentVariables["NEXUSDB_PGDATABASE"] = Database;
            _host = Process.Start(start);
            _host.OutputDataReceived += (_, e) => { lock (_hostOutput) _hostOutput.Add(e.Data); };
            _host.ErrorDataReceived += (_, e) => { lock (_hostOutput) _hostOutput.Add(e.Data); };
            // Reading both streams asynchronously keeps the host from blocking on full pipes. The
            // collected lines go into the error message of WaitUntilHealthy.
            _host.BeginOutputReadLine();
            _host.BeginErrorReadLine();
            // Blocks until /health answers OK, or throws after 120 seconds or as soon as the host
            // exits.
            WaitUntilHealthy(port);

            // Mono takes %AppData% from XDG_CONFIG_HOME, and keeps the saved settings below XDG_DATA_HOME.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _configHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _configHome);
            // These calls come after the environment change, so the key, IV, salt and config file
            // are written below the temp folder.
            EncryptionService.CreateAesKeyAndIv(DirectoryHelper.GetEncryptionDir());
            CryptographyService.SaveSalt(HashingService.CreateSalt(16));
            // The config is serialized as JSON with Encrypted set to false, the loopback address
            // and the port the host listens on.
            File.WriteAllText(DirectoryHelper.GetUserSpecificBackendConfigFilePath(),
                JsonConvert.SerializeObject(new BackendConfig { Address = "127.0.0.1", Port = port, Encrypted = false }));
        }

        public string Root { get; }

        public string HostDir { get; }

        public string AddinUpdateFile { get; }

        /// <summary>Logs the user in as the login window does.</summary>
        public async Task LogIn()
        {
            // The back end must answer 200. The token and credentials are then saved to the
            // settings and the token cache, and the login flag is set, in that order.
            var response = await LoginHelper.Login(User, Password);
            Assert.Equal(HttpStatusCode.OK, response.Status);
            SettingsService.SaveSettings(response.Token, response.UserName, response.UserPassword);
            TokenCache.SetJwt(response.Token);
            LoginViewModel.Instance.IsLoggedIn = true;
        }

        /// <summary>Runs SQL in the tests' database through psql; values are psql variables (:'name').</summary>
        public static string Sql(string sql, params (string Name, string Value)[] variables)
        {
            // -X skips the psqlrc file, -q keeps psql quiet, and -t with -A prints bare rows, so a
            // single value comes back without decoration. ON_ERROR_STOP makes a failing statement
            // end psql with a nonzero exit, which Run turns into an exception.
            var arguments = $"-X -q -t -A -v ON_ERROR_STOP=1 -h 127.0.0.1 -p 16000 -U rag -d {Database}" +
                string.Concat(variables.Select(variable => $" -v \"{variable.Name}={variable.Value}\""));
            return Run("psql", arguments, sql);
        }

        public void Dispose()
        {
            // A host that has already died is left alone. A live one is killed and waited for
            // before any files are deleted.
            if (!_host.HasExited)
            {
                _host.Kill();
                _host.WaitForExit();
            }
            // The update file lies in the host's build output rather than the temp folder, so it
            // is deleted on its own.
            File.Delete(AddinUpdateFile);
            TokenCache.DeleteJwt();
            LoginViewModel.Instance.IsLoggedIn = false;
            // The saved login goes; under Mono the settings may be kept in the user's own folder.
            Settings.Default.Reset();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previousConfigHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previousDataHome);
            // The folder is deleted only after the variables are restored, so nothing new resolves
            // into it.
            Directory.Delete(_configHome, true);
        }

        private static void AddUser()
        {
            var id = Guid.NewGuid().ToString();
            // One user row, then one rights row for each entry in Rights, all linked through the
            // same :'id'. The database gives each rights row its own UUID.
            var sql = "INSERT INTO winmacs.Benutzer (AutoRel, LoginKurzel, Passwort, SuperAdmin) VALUES (:'id', :'name', :'pw', false);" +
                string.Concat(Rights.Select(right => $"INSERT INTO winmacs.Benutzer_Rechte (AutoRel, Benutzer, Recht) VALUES (gen_random_uuid(), :'id', '{right}');"));
            // The stored password is the output of EncryptDelphi, while LogIn sends the plain
            // Password.
            Sql(sql, ("id", id), ("name", User), ("pw", EncryptionService.EncryptDelphi(Password)));
        }

        private void WaitUntilHealthy(int port)
        {
            using (var client = new HttpClient())
            {
                // While the host is not yet listening, the blocking GET fails with an
                // AggregateException from .Result, which is ignored before the next try.
                var until = DateTime.Now.AddSeconds(120);
                while (true)
                {
                    try
                    {
                        if (client.GetAsync($"http://127.0.0.1:{port}/health").Result.StatusCode == HttpStatusCode.OK) return;
                    }
                    catch (AggregateException)
                    {
                        // not listening yet
                    }
                    // The check ends early when the host process has exited and otherwise at the
                    // deadline. The lock keeps the handlers from adding lines while the list is
                    // joined.
                    if (_host.HasExited || DateTime.Now > until)
                    {
                        lock (_hostOutput) throw new InvalidOperationException("The back end did not get healthy:\n" + string.Join("\n", _hostOutput));
                    }
                    Thread.Sleep(500);
                }
            }
        }

        private static string Run(string fileName, string arguments, string input = null)
        {
            var start = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["NEXUSDB_PGDATABASE"] = Database;
            using (var process = Process.Start(start))
            {
                // The input is written and the stream is closed first, so psql sees the end of its
                // input. With empty input the stream closes at once.
                process.StandardInput.Write(input ?? string.Empty);
                process.StandardInput.Close();
                // stderr is read asynchronously while stdout is read to the end, so neither pipe
                // fills up and blocks the child.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException($"{fileName} failed: {error.Result}");
                }
                // The output is returned trimmed, so a single psql value comes back without its
                // newline.
                return output.Trim();
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the OS choose a free port. The listener is stopped so the host can bind
            // that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // If no ancestor holds Backend.sln, Parent eventually becomes null, and the next check
            // throws NullReferenceException.
            while (!File.Exists(Path.Combine(dir.FullName, "Backend.sln")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }
    }
}
