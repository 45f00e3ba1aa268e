/*
 * Reads, restores and writes the backend connection settings (address, port, HTTPS flag), which
 * are kept as JSON in a per-user file, and probes the server's health endpoint. TestConnection
 * loads the per-user file into the cached _config field. If that fails it falls back to
 * RestoreDefault, which copies the default file over the per-user one and reloads it, and then it
 * calls /health. SaveBackendConfig checks the health URL for the new values first and writes them
 * only if the server answers. File access goes through one lock object, and caught failures are
 * logged and turned into false or null rather than rethrown.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.Util;
using Valrarix.Components.DependencyInjection;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Valrarix.Aktenfinder.Api {
    class BackendConfigService {
        /// <summary>
        /// Guards only the file access inside single methods; _config itself is read and assigned
        /// outside this lock.
        /// </summary>
        private readonly object _configLock = new object();
        /// <summary>
        /// Cached config, filled lazily by TestConnection or by RestoreDefault; it stays null when
        /// neither file could be read and parsed.
        /// </summary>
        private BackendConfig _config;

        /// <summary>
        /// Returns true only when a config is available and the health endpoint answers. Each
        /// failure path shows its own message box before returning false, so callers need not
        /// report the error again.
        /// </summary>
        public async Task<bool> TestConnection() {
            try {
                if (_config == null)
                    _config = GetUserSpecificBackendConfig();
                // RestoreDefault assigns _config as a side effect, so the next null check sees its
                // result.
                if (_config == null) {
                    RestoreDefault();
                }
                // Reached when both the per-user file and the restore from the default file gave
                // no config; the message names the default path because that is where a restore
                // reads from.
                if (_config == null) {
                    string errorMessage = $"Die Backend Konfigurationsdatei konnte nicht gefunden werden. Erwarteter Pfad: {DirectoryHelper.GetDefaultBackendConfigFilePath()}";
                    MessageBox.Show($"Beim Ermitteln der Informationen für das Backend ist ein Fehler aufgetreten: {errorMessage}", "WM Smartmail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                var apiCall = new ApiCall(new HttpClient());
                string scheme = _config.Encrypted ? "https://" : "http://";
                string url = $"{scheme}{_config.Address}:{_config.Port.ToString()}/health";

                var hasConnection = await apiCall.HasConnection(url);
                if (!hasConnection) {
                    string message = $"Es konnte keine erfolgreiche Verbindung mit dem Valrarix Application Server hergestellt werden." +
                        $"{Environment.NewLine}{Environment.NewLine}Stellen Sie sicher, dass der Dienst am Laufen ist und bereit ist die Anfrage zu verarbeiten.{Environment.NewLine}{Environment.NewLine}Wenn die Verbindungsinformationen korrekt sind und der Dienst am Laufen ist, können über den Health Check Details eingesehen werden.";
                    MessageBox.Show(message, "WM Smartmail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            } catch (Exception ex) {
                DI.Resolve<NLog.ILogger>().Error(ex, "Error testing backend connection.");
                MessageBox.Show($"Beim Ermitteln der Informationen für das Backend ist ein Fehler aufgetreten: {ex.Message}", "WM Smartmail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null instead of throwing when the file is missing, unreadable or not valid JSON;
        /// a file containing JSON null also deserializes to null.
        /// </summary>
        public BackendConfig GetUserSpecificBackendConfig() {
            try {
                lock (_configLock) {
                    var configContent = File.ReadAllText(DirectoryHelper.GetUserSpecificBackendConfigFilePath());
                    return JsonConvert.DeserializeObject<BackendConfig>(configContent);
                }
            } catch (Exception ex) {
                DI.Resolve<NLog.ILogger>().Warn(ex, "Error getting user specific backendconfig.");
                return null;
            }
        }

        /// <summary>
        /// Returns the raw text without parsing it, so RestoreDefault copies the file verbatim; on
        /// failure the user is shown the expected path and null is returned.
        /// </summary>
        private string GetDefaultBackendConfig() {
            try {
                lock (_configLock) {
                    return File.ReadAllText(DirectoryHelper.GetDefaultBackendConfigFilePath());
                }
            } catch (Exception ex) {
                DI.Resolve<NLog.ILogger>().Error(ex, "Error getting default backend config.");
                var path = DirectoryHelper.GetDefaultBackendConfigFilePath();
                MessageBox.Show($"Beim Ermitteln der Informationen für das Backend ist ein Fehler aufgetreten: Die Default Backend Konfigurationsdatei wurde nicht gefunden. Erwarteter Pfad: '{path}'", "WM Smartmail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }

        /// <summary>
        /// Overwrites any existing per-user file with the default content.
        /// </summary>
        public bool RestoreDefault() {
            try {
                // Does nothing if the folder already exists; it is needed so the write below does
                // not fail on first use.
                Directory.CreateDirectory(DirectoryHelper.GetAddinAppDataDir());
                var defaultConfig = GetDefaultBackendConfig();
                var path = DirectoryHelper.GetUserSpecificBackendConfigFilePath();
                File.WriteAllText(path, defaultConfig);
                // Reloading through GetUserSpecificBackendConfig parses the copied text and
                // refreshes the cache in one step. The method returns true once the file is
                // written, whatever the reload produced.
                _config = GetUserSpecificBackendConfig();
                return true;
            } catch (Exception ex) {
                DI.Resolve<NLog.ILogger>().Error(ex, "Error restoring default backend config.");
                return false;
            }
        }

        /// <summary>
        /// Nothing is written unless the health check for the new address succeeds; the cached
        /// _config of this instance is not updated here.
        /// </summary>
        public async Task<bool> SaveBackendConfig(string address, int port, bool isHttps) {
            var apiCall = new ApiCall(new HttpClient());
            string url = UrlBuilder.GetHealthCheckUrl(address, port, isHttps);
            var hasConnection = await apiCall.HasConnection(url);
            if (!hasConnection) {
                MessageBox.Show($"Es konnte keine Verbindung mit Valrarix Application Server mit der angegebenen Adresse '{url}' hergestellt werden.", "WM Smartmail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            var config = new BackendConfig {
                Address = address,
                Port = port,
                Encrypted = isHttps
            };
            return SaveBackendConfigToFile(config);
        }

        /// <summary>
        /// Edits the existing per-user JSON in place instead of serializing backendConfig, so
        /// properties other than Address, Port and Encrypted are kept. The per-user file must
        /// already exist; a missing file ends in the catch and the message box.
        /// </summary>
        private bool SaveBackendConfigToFile(BackendConfig backendConfig) {
            try {
                lock (_configLock) {
                    var path = DirectoryHelper.GetUserSpecificBackendConfigFilePath();
                    var configContent = File.ReadAllText(path);
                    dynamic jsonObj = JsonConvert.DeserializeObject(configContent);
                    // Content that parses to null gets no fields set and is written back as
                    // "null".
                    if (jsonObj != null) {
                        jsonObj["Address"] = backendConfig.Address;
                        jsonObj["Port"] = backendConfig.Port;
                        jsonObj["Encrypted"] = backendConfig.Encrypted;
                    }
                    string output = JsonConvert.SerializeObject(jsonObj, Formatting.Indented);
                    File.WriteAllText(path, output);
                    return true;
                }
            } catch (Exception ex) {
                DI.Resolve<NLog.ILogger>().Error(ex, "Error while saving backend config to file.");
                MessageBox.Show($"Beim Speichern der Backend Konfiguration ist ein Fehler aufgetreten: {ex.Message}", "WM Smartmail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
    }
}
