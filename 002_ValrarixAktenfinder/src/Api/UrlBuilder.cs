/*
 * Maps each ApiEndpoint value to a full URL on the application server, built from the per-user
 * backend config, which is read once when an instance is constructed. Versioned endpoints share a
 * "/v1" base path, while the health check uses only scheme, host and port. A static helper builds
 * the same health URL from explicit values, so a candidate address can be tested before it is
 * saved. Because the config is captured at construction, an instance does not see later changes to
 * the file; a new UrlBuilder picks them up.
 */
using Valrarix.Aktenfinder.Enums;
using System;

namespace Valrarix.Aktenfinder.Api {
    class UrlBuilder {
        private const string ApplicationServerApiVersion = "1";
        /// <summary>
        /// Own service instance, used only to load the config in the constructor.
        /// </summary>
        private readonly BackendConfigService _backendConfigService = new BackendConfigService();
        /// <summary>
        /// Null when the per-user file is missing or invalid. Construction still succeeds, and the
        /// failure shows up later in GetBaseUrl.
        /// </summary>
        private readonly Models.BackendConfig _backendConfig;

        public UrlBuilder() {
            _backendConfig = _backendConfigService.GetUserSpecificBackendConfig();
        }

        public string GetUrl(ApiEndpoint endpoint) {
            // Computed before the switch, so a missing config throws even for CheckConnection,
            // which does not use this value.
            string baseUrl = GetBaseUrl(true);

            string url;
            switch (endpoint) {
                case ApiEndpoint.CheckConnection:
                    url = $"{GetBaseUrl(false)}/health";
                    break;
                case ApiEndpoint.Authenticate:
                    url = $"{baseUrl}/auth";
                    break;
                case ApiEndpoint.GetMailboxes:
                    url = $"{baseUrl}/wmdoku/mailboxes";
                    break;
                case ApiEndpoint.ProposeDossiers:
                    url = $"{baseUrl}/wmsmartmail/dossiers/propose";
                    break;
                case ApiEndpoint.ProposeAllDossiers:
                    url = $"{baseUrl}/wmsmartmail/dossiers/propose-all";
                    break;
                case ApiEndpoint.SearchDossiers:
                    url = $"{baseUrl}/wmsmartmail/dossiers/search";
                    break;
                case ApiEndpoint.SearchAllDossiers:
                    url = $"{baseUrl}/wmsmartmail/dossiers/search-all";
                    break;
                case ApiEndpoint.ImportToDossier:
                    url = $"{baseUrl}/wmsmartmail/dossiers/assign";
                    break;
                case ApiEndpoint.ImportHistory:
                    url = $"{baseUrl}/wmsmartmail/dossiers/importhistory";
                    break;
                case ApiEndpoint.ImportHistoryDetailed:
                    url = $"{baseUrl}/wmsmartmail/dossiers/importhistorydetailed";
                    break;
                case ApiEndpoint.GetLastCheckedMailDate:
                    url = $"{baseUrl}/wmsmartmail/dossiers/getlastcheckedmaildate";
                    break;
                case ApiEndpoint.UpdateLastCheckedMailDate:
                    url = $"{baseUrl}/wmsmartmail/dossiers/updatelastcheckedmaildate";
                    break;
                case ApiEndpoint.NotaryPrefixes:
                    url = $"{baseUrl}/wmsmartmail/dossiers/notaryprefixes";
                    break;
                case ApiEndpoint.RegisterNumberSeparators:
                    url = $"{baseUrl}/wmsmartmail/dossiers/register-number-separators";
                    break;
                case ApiEndpoint.GetMinVersionAddin:
                    url = $"{baseUrl}/wmsmartmail/addin/getlatestversion";
                    break;
                case ApiEndpoint.UpdateAddin:
                    url = $"{baseUrl}/wmsmartmail/addin/update";
                    break;
                case ApiEndpoint.GetLatestVersionAutoupdater:
                    url = $"{baseUrl}/wmsmartmail/autoupdater/getlatestversion";
                    break;
                case ApiEndpoint.UpdateAutoupdater:
                    url = $"{baseUrl}/wmsmartmail/autoupdater/update";
                    break;
                case ApiEndpoint.KeepAlive:
                    url = $"{baseUrl}/wmsmartmail/keepalive";
                    break;
                case ApiEndpoint.RenameTermsGetAll:
                    url = $"{baseUrl}/wmsmartmail/renameterms/getall";
                    break;
                case ApiEndpoint.RenameTermsAdd:
                    url = $"{baseUrl}/wmsmartmail/renameterms/add";
                    break;
                case ApiEndpoint.RenameTermsUpdate:
                    url = $"{baseUrl}/wmsmartmail/renameterms/update";
                    break;
                case ApiEndpoint.RenameTermsRemove:
                    url = $"{baseUrl}/wmsmartmail/renameterms/remove";
                    break;
                // This endpoint and DownloadLogs sit directly under the versioned base, not under
                // the wmsmartmail path.
                case ApiEndpoint.RagUserPassword:
                    url = $"{baseUrl}/raguserpassword";
                    break;
                case ApiEndpoint.DownloadLogs:
                    url = $"{baseUrl}/files/logs";
                    break;
                // Any value without a case ends here, including integers cast to the enum, so a
                // new ApiEndpoint member needs its own case.
                default:
                    throw new ArgumentNullException("endpoint");
            }
            return url;
        }

        public static string GetHealthCheckUrl(string address, int port, bool isHttps) {
            string scheme = isHttps ? "https://" : "http://";
            return $"{scheme}{address}:{port.ToString()}/health";
        }

        /// <summary>
        /// Throws when no config was loaded. The address is inserted as stored, with no handling of
        /// a scheme or trailing slash.
        /// </summary>
        private string GetBaseUrl(bool includeVersion) {
            if (_backendConfig == null)
                throw new ArgumentNullException("_backendConfig");
            string scheme = _backendConfig.Encrypted ? "https://" : "http://";
            if (includeVersion)
                return $"{scheme}{_backendConfig.Address}:{_backendConfig.Port.ToString()}/v1";
            else
                return $"{scheme}{_backendConfig.Address}:{_backendConfig.Port.ToString()}";
        }
    }
}
