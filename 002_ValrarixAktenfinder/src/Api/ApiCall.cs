using Newtonsoft.Json;
using NLog;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.Util;
using Valrarix.Components.DependencyInjection;
using Valrarix.DataTransfer.Models;
using Valrarix.DataTransfer.Models.DTOs;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Valrarix.Aktenfinder.Api
{
    /// <summary>
    /// Handles the communication with the server API.
    /// </summary>
    public class ApiCall
    {
        /// <summary>
        /// Handles HTTP Requests/Responses.
        /// </summary>
        private readonly HttpClient _httpClient;

        /// <summary>
        /// Used only by Assign, because an import can take far longer than the default timeout. The
        /// limit here is 600 s, that is 10 minutes.
        /// </summary>
        private readonly HttpClient _httpClientLongTimeout;
        private readonly UrlBuilder _urlBuilder;
        private readonly ApiResponseService _responseService;

        public ApiCall(HttpClient httpClient)
        {
            _httpClient = httpClient;
            // This client is created per ApiCall instance and is never disposed here.
            _httpClientLongTimeout = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(600)
            };
            _urlBuilder = new UrlBuilder();
            _responseService = new ApiResponseService();
        }

        #region Connection

        /// <summary>
        /// A GET that returns OK means reachable. Any other status, or any exception such as a
        /// timeout or DNS failure, returns false and never throws.
        /// </summary>
        public async Task<bool> HasConnection(string url = null)
        {
            try
            {
                // An empty or whitespace url falls back to the configured connection-check
                // endpoint.
                if (string.IsNullOrWhiteSpace(url))
                {
                    url = _urlBuilder.GetUrl(ApiEndpoint.CheckConnection);
                }
                HttpResponseMessage response = await _httpClient.GetAsync(url);
                return response.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception ex)
            {
                DI.Resolve<ILogger>().Error(ex, $"Error doing connection test with url: '{url}'");
                return false;
            }
        }

        #endregion

        #region Login, Logout, Authentification

        /// <summary>
        /// Validate user log in
        /// </summary>
        /// <param name="postData">Login data</param>
        /// <returns>LoginResponse</returns>
        public async Task<LoginResponse> Authenticate(ByteArrayContent postData)
        {
            if (postData == null)
            {
                throw new ArgumentNullException(nameof(postData));
            }

            // Every call first makes a separate reachability request, so each operation costs two
            // round trips. A failed check is reported as 503 without contacting the real endpoint.
            if (!(await HasConnection())) // no connection
            {
                // This status is made up on the client, so callers cannot tell it apart from a
                // real 503 sent by the server.
                return new LoginResponse
                {
                    Status = HttpStatusCode.ServiceUnavailable
                };
            }

            var url = _urlBuilder.GetUrl(ApiEndpoint.Authenticate);
            // The login body is sent as given and has no JWT.
            var httpResponse = await _httpClient.PostAsync(url, postData);

            LoginResponse response = await _responseService.GetLoginResponse(httpResponse);

            return response;
        }

        #endregion Login, Logout, Authentification

        #region Search

        /// <summary>
        /// Handles the proposing logic by sending the ProposeDto as request to the API.
        /// </summary>
        /// <param name="jwt">JSON Web Token</param>
        /// <param name="dto">Contains the given mail and document destination searchTerms.</param>
        public async Task<DossierResponse> Propose(string jwt, ProposeDto dto)
        {
            // The JWT is validated before the connection check, so a bad token throws even when
            // offline.
            HttpHelper.CheckParameters(jwt);

            if (!(await HasConnection())) // no connection
            {
                return new DossierResponse
                {
                    Status = HttpStatusCode.ServiceUnavailable
                };
            }

            var url = _urlBuilder.GetUrl(ApiEndpoint.ProposeDossiers);
            var request = HttpHelper.CreateHttpRequestMessage(url, dto, jwt);
            var httpResponse = await _httpClient.SendAsync(request);

            // On OK the body must be a JSON array of Dossier.
            var response = await _responseService.GetResponse<DossierResponse>(httpResponse, typeof(DossierResponse), typeof(List<Dossier>));

            // Logged for all outcomes, including 400 and 500 errors, but not for the offline early
            // return above.
            LoggingService.LogPropose(dto, response);

            return response;
        }

        /// <summary>
        /// Handles the proposing all logic by sending the ProposeDto as request to the API.
        /// </summary>
        /// <param name="jwt">JSON Web Token</param>
        /// <param name="dto">Contains the given mail and document destination searchTerms.</param>
        public async Task<DossierResponse> ProposeAll(string jwt, ProposeDto dto)
        {
            // This is the same flow as Propose but targets the propose-all endpoint.
            HttpHelper.CheckParameters(jwt);

            if (!(await HasConnection())) // no connection
            {
                return new DossierResponse
                {
                    Status = HttpStatusCode.ServiceUnavailable
                };
            }

            var url = _urlBuilder.GetUrl(ApiEndpoint.ProposeAllDossiers);
            var request = HttpHelper.CreateHttpRequestMessage(url, dto, jwt);
            var httpResponse = await _httpClient.SendAsync(request);

            var response = await _responseService.GetResponse<DossierResponse>(httpResponse, typeof(DossierResponse), typeof(List<Dossier>));

            LoggingService.LogPropose(dto, response);

            return response;
        }

        /// <summary>
        /// Handles the dossier (via rm-number) search logic by sending the search terms as request to the API.
        /// Returns all similar assigned documents to exactly one dossier (rm-number search).
        /// </summary>
        /// <param name="jwt">JSON Web Token</param>
        /// <param name="searchQuery">search terms and rm-number</param>
        public async Task<DossierResponse> Search(string jwt, string searchQuery)
        {
            HttpHelper.CheckParameters(jwt);

            if (!(await HasConnection())) // no connection
            {
                return new DossierResponse
                {
                    Status = HttpStatusCode.ServiceUnavailable
                };
            }

            var url = _urlBuilder.GetUrl(ApiEndpoint.SearchDossiers);
            // The query string is passed as the request content, not as a URL parameter.
            var request = HttpHelper.CreateHttpRequestMessage(url, searchQuery, jwt);
            var httpResponse = await _httpClient.SendAsync(request);

            var response = await _responseService.GetResponse<DossierResponse>(httpResponse, typeof(DossierResponse), typeof(List<Dossier>));

            LoggingService.LogSearch(searchQuery, response);

            return response;
        }

        /// <summary>
        /// Handles the search all (recent) dossiers logic by sending the search terms as request to the API.
        /// </summary>
        /// <param name="jwt">JSON Web Token</param>
        /// <param name="searchQuery">search terms and rm-number</param>
        public async Task<DossierResponse> SearchAll(string jwt, string searchQuery)
        {
            // This is the same flow as Search but targets the search-all endpoint.
            HttpHelper.CheckParameters(jwt);

            if (!(await HasConnection())) // no connection
            {
                return new DossierResponse
                {
                    Status = HttpStatusCode.ServiceUnavailable
                };
            }

            var url = _urlBuilder.GetUrl(ApiEndpoint.SearchAllDossiers);
            var request = HttpHelper.CreateHttpRequestMessage(url, searchQuery, jwt);
            var httpResponse = await _httpClient.SendAsync(request);

            var response = await _responseService.GetResponse<DossierResponse>(httpResponse, typeof(DossierResponse), typeof(List<Dossier>));

            LoggingService.LogSearch(searchQuery, response);

            return response;
        }

        #endregion

        #region Assigning

        /// <summary>
        /// Handles the hard assign action by sending the AssignDto to the API. 
        /// </summary>
        /// <param name="jwt">JSON Web Token</param>
        /// <param name="dto">Contains the given mail and document destinations.</param>
        /// <returns>Response Message</returns>
        public async Task<AssignResponse> Assign(string jwt, AssignDto dto)
        {
            // An offline check returns 503 before LogImportStarted, so no start or finish entry is
            // logged.
            HttpHelper.CheckParameters(jwt);

            if (!(await HasConnection())) // no connection
            {
                return new AssignResponse
                {
                    Status = HttpStatusCode.ServiceUnavailable
                };
            }

            var url = _urlBuilder.GetUrl(ApiEndpoint.ImportToDossier);
            var request = HttpHelper.CreateHttpRequestMessage(url, dto, jwt);

            // The start is logged before sending, so the log shows the import even if SendAsync
            // throws. A thrown exception then leaves no finish entry.
            LoggingService.LogImportStarted(dto);

            // This is the only call on the long-timeout client.
            var httpResponse = await _httpClientLongTimeout.SendAsync(request);

            // GetAssignResponse also writes the finish log entry.
            var response = await _responseService.GetAssignResponse(dto, httpResponse);

            return response;
        }

        #endregion

        #region Analysis

        /// <summary>
        /// Gets the mailboxes of the user.
        /// </summary>
        /// <param name="jwt">JSON Web Token String</param>
        /// <returns>All mailboxes of the user</returns>
        public async Task<MailboxesResponse> Mailboxes(string jwt)
        {
            HttpHelper.CheckParameters(jwt);

            if (!(await HasConnection())) // no connection
            {
                return new MailboxesResponse
                {
                    Status = HttpStatusCode.ServiceUnavailable
                };
            }

            var url = _urlBuilder.GetUrl(ApiEndpoint.GetMailboxes);
            var request = HttpHelper.CreateHttpRequestMessage(url, jwt);
            var httpResponse = await _httpClient.SendAsync(request);

            // On OK the body must be a JSON array of strings.
            var response = await _responseService.GetResponse<MailboxesResponse>(httpResponse, typeof(MailboxesResponse), typeof(List<string>));

            return response;
        }
        /// <summary>
        /// Handles the import history request by sending the unique mail ids (tpc.hash) to the API.
        /// </summary>
        /// <param name="jwt">JSON Web Token string</param>
        /// <param name="mailHashes">All mail ids of the mails to check for.</param>
        /// <returns>Every mail is either imported or not imported</returns>
        public async Task<ImportHistoryResponse> ImportHistory(string jwt, List<string> mailHashes)
        {
           HttpHelper.CheckParameters(jwt);

            if (!(await HasConnection())) // no connection
            {
                return new ImportHistoryResponse
                {
                    Status = HttpStatusCode.ServiceUnavailable
                };
            }

            var url = _urlBuilder.GetUrl(ApiEndpoint.ImportHistory);
            var request = HttpHelper.CreateHttpRequestMessage(url, mailHashes, jwt);
            var httpResponse = await _httpClient.SendAsync(request);

            // The result maps each sent hash to an imported flag.
            var response = await _responseService.GetResponse<ImportHistoryResponse>(httpResponse, typeof(ImportHistoryResponse), typeof(Dictionary<string, bool>));

            return response;
        }

        /// <summary>
        /// Handles the detailed import history request by sending the unique mail ids (tpc.hash) to the API.
        /// </summary>
        /// <param name="jwt">JSON Web Token string</param>
        /// <param name="mailHashes">All mail ids of the mails to check for.</param>
        /// <returns>The import history of every mail</returns>
        public async Task<ImportHistoryDetailedResponse> ImportHistoryDetailed(string jwt, List<string> mailHashes)
        {
           HttpHelper.CheckParameters(jwt);

            if (!(await HasConnection())) // no connection
            {
                return new ImportHistoryDetailedResponse
                {
                    Status = HttpStatusCode.ServiceUnavailable
                };
            }

            var url = _urlBuilder.GetUrl(ApiEndpoint.ImportHistoryDetailed);
            var request = HttpHelper.CreateHttpRequestMessage(url, mailHashes, jwt);
            var httpResponse = await _httpClient.SendAsync(request);

            // The result maps each hash to its ImportHistory record.
            var response = await _responseService.GetResponse<ImportHistoryDetailedResponse>(httpResponse, typeof(ImportHistoryDetailedResponse), typeof(Dictionary<string, ImportHistory>));

            return response;
        }

        /// <summary>
        /// Gets the last date which was checked for duplicate DMS by the flow agent
        /// </summary>
        /// <param name="jwt">JSON Web Token string</param>
        /// <returns>The last checked mail date</returns>
        public async Task<GetLastCheckedMailDateResponse> GetLastCheckedMailDate(string jwt)
        {
            HttpHelper.CheckParameters(jwt);

            if (!(await HasConnection())) // no connection
            {
                return new GetLastCheckedMailDateResponse
                {
                    Status = HttpStatusCode.ServiceUnavailable
                };
            }

            var url = _urlBuilder.GetUrl(ApiEndpoint.GetLastCheckedMailDate);
            var request = HttpHelper.CreateHttpRequestMessage(url, jwt);
            var httpResponse = await _httpClient.SendAsync(request);

            // The result type is nullable, so a JSON null body gives a null date rather than
            // failing.
            var response = await _responseService.GetResponse<GetLastCheckedMailDateResponse>(httpResponse, typeof(GetLastCheckedMailDateResponse), typeof(DateTime?));

            return response;
        }

        /// <summary>
        /// Updates the last date which was checked for duplicate DMS by the flow agent
        /// </summary>
        /// <param name="jwt">JSON Web Token string</param>
        /// <param name="dateValue">New last checked mail date</param>
        public async Task<UpdateLastCheckedMailDateResponse> UpdateLastCheckedMailDate(string jwt, DateTime dateValue)
        {
            HttpHelper.CheckParameters(jwt);

            if (!(await HasConnection())) // no connection
            {
                return new UpdateLastCheckedMailDateResponse
                {
                    Status = HttpStatusCode.ServiceUnavailable
                };
            }

            var url = _urlBuilder.GetUrl(ApiEndpoint.UpdateLastCheckedMailDate);
            var request = HttpHelper.CreateHttpRequestMessage(url, dateValue, jwt);
            var httpResponse = await _httpClient.SendAsync(request);

            // No resultType is given, so on OK only Status is set and the body is ignored.
            var response = await _responseService.GetResponse<UpdateLastCheckedMailDateResponse>(httpResponse, typeof(UpdateLastCheckedMailDateResponse));

            return response;
        }

        #endregion

        #region Versioning

        /// <summary>
        /// Returns the required addin build number. Used by the user for compatibility check and by the autoupdater to update the version.
        /// </summary>
        public async Task<AddinVersionResponse> GetMinAddinVersion()
        {
            // The version calls send no JWT, so they also work before login.
            if (!(await HasConnection())) // no connection
            {
                return new AddinVersionResponse
                {
                    Status = HttpStatusCode.ServiceUnavailable
                };
            }

            var url = _urlBuilder.GetUrl(ApiEndpoint.GetMinVersionAddin);
            var request = HttpHelper.CreateHttpRequestMessage(url);
            var httpResponse = await _httpClient.SendAsync(request);

            // The body is deserialized as a Version.
            var response = await _responseService.GetResponse<AddinVersionResponse>(httpResponse, typeof(AddinVersionResponse), typeof(Version));

            return response;
        }

        /// <summary>
        /// Returns the latest autoupdater version.
        /// </summary>
        public async Task<AutoupdaterVersionResponse> GetLatestAutoupdaterVersion()
        {
            if (!(await HasConnection())) // no connection
            {
                return new AutoupdaterVersionResponse
                {
                    Status = HttpStatusCode.ServiceUnavailable
                };
            }

            var url = _urlBuilder.GetUrl(ApiEndpoint.GetLatestVersionAutoupdater);
            var request = HttpHelper.CreateHttpRequestMessage(url);
            var httpResponse = await _httpClient.SendAsync(request);

            var response = await _responseService.GetResponse<AutoupdaterVersionResponse>(httpResponse, typeof(AutoupdaterVersionResponse), typeof(Version));

            return response;
        }

        /// <summary>
        /// Returns the required addin update.
        /// </summary>
        public async Task<AddinUpdateResponse> UpdateAddin()
        {
            if (!(await HasConnection())) // no connection
            {
                return new AddinUpdateResponse
                {
                    Status = HttpStatusCode.ServiceUnavailable
                };
            }

            var url = _urlBuilder.GetUrl(ApiEndpoint.UpdateAddin);
            var request = HttpHelper.CreateHttpRequestMessage(url);
            var httpResponse = await _httpClient.SendAsync(request);

            // The body is deserialized into an AddinUpdate.
            var response = await _responseService.GetResponse<AddinUpdateResponse>(httpResponse, typeof(AddinUpdateResponse), typeof(AddinUpdate));

            return response;
        }

        /// <summary>
        /// Returns the required autoupdater update.
        /// </summary>
        public async Task<AutoupdaterUpdateResponse> UpdateAutoupdater()
        {
            if (!(await HasConnection())) // no connection
            {
                return new AutoupdaterUpdateResponse
                {
                    Status = HttpStatusCode.ServiceUnavailable
                };
            }

            var url = _urlBuilder.GetUrl(ApiEndpoint.UpdateAutoupdater);
            var request = HttpHelper.CreateHttpRequestMessage(url);
            var httpResponse = await _httpClient.SendAsync(request);

            // The body is deserialized into an AutoupdaterUpdate.
            var response = await _responseService.GetResponse<AutoupdaterUpdateResponse>(httpResponse, typeof(AutoupdaterUpdateResponse), typeof(AutoupdaterUpdate));

            return response;
        }

        #endregion

        #region Checking 

        /// <summary>
        /// Sends a simple keep alive to the server.
        /// </summary>
        /// <param name="jwt">JSON Web Token</param>
        public async Task KeepAlive(string jwt)
        {
            HttpHelper.CheckParameters(jwt);

            // Offline returns quietly, so a missed keep-alive is never reported to the caller.
            if (!(await HasConnection())) // no connection
            {
                return;
            }
                
            var url = _urlBuilder.GetUrl(ApiEndpoint.KeepAlive);
            var request = HttpHelper.CreateHttpRequestMessage(url, jwt);

            // The reply is neither checked nor disposed. A transport exception still propagates.
            await _httpClient.SendAsync(request);
        }

        #endregion

        #region Databases
        #region Rename terms

        /// <summary>
        /// Gets all RenameTerms.
        /// </summary>
        /// <param name="jwt">JSON Web Token</param>
        /// <returns>All RenameTerms</returns>
        public async Task<RenameTermsResponse> GetAllRenameTerms(string jwt)
        {
            // Unlike the analysis calls, this skips CheckParameters, so the jwt is passed on
            // without that check.
            if (!(await HasConnection())) // no connection
            {
                return new RenameTermsResponse
                {
                    Status = HttpStatusCode.ServiceUnavailable
                };
            }

            var url = _urlBuilder.GetUrl(ApiEndpoint.RenameTermsGetAll);
            // GetAllRenameTerms builds the request with (url, jwt), the same call shape used by
            // Mailboxes.
            var request = HttpHelper.CreateHttpRequestMessage(url, jwt);
            var httpResponse = await _httpClient.SendAsync(request);

            var response = await _responseService.GetResponse<RenameTermsResponse>(httpResponse, typeof(RenameTermsResponse), typeof(Dictionary<string, string>));

            return response;
        }

        
        /// <summary>
        /// Adds a new rename term.
        /// </summary>
        /// <param name="jwt">JSON Web Token</param>
        /// <param name="toAdd">New rename term</param>
        /// <returns>All RenameTerms</returns>
        public async Task<RenameTermsResponse> AddRenameTerm(string jwt, KeyValuePair<string, string> toAdd)
        {
            if (!(await HasConnection())) // no connection
            {
                return new RenameTermsResponse
                {
                    Status = HttpStatusCode.ServiceUnavailable
                };
            }

            // get http response 
            var httpResponse = await GetHttpResponse(ApiEndpoint.RenameTermsAdd, toAdd, jwt);

            var response = await _responseService.GetResponse<RenameTermsResponse>(httpResponse, typeof(RenameTermsResponse), typeof(Dictionary<string, string>));

            return response.Status == HttpStatusCode.OK ? await GetAllRenameTerms(jwt) : response;
        }

        /// <summary>
        /// Removes a rename term
        /// </summary>
        /// <param name="jwt">JSON Web Token</param>
        /// <param name="key">Rename term which should be removed</param>
        /// <returns>All RenameTerms</returns>
        public async Task<RenameTermsResponse> RemoveRenameTerm(string jwt, string key)
        {
            if (!(await HasConnection())) // no connection
            {
                return new RenameTermsResponse
                {
                    Status = HttpStatusCode.ServiceUnavailable
                };
            }

            // get http response 
            var httpResponse = await GetHttpResponse(ApiEndpoint.RenameTermsRemove, key, jwt);

            var response = await _responseService.GetResponse<RenameTermsResponse>(httpResponse, typeof(RenameTermsResponse), typeof(Dictionary<string, string>));

            return response.Status == HttpStatusCode.OK ? await GetAllRenameTerms(jwt) : response;
        }
        
        /// <summary>
        /// Renames a rename term.
        /// </summary>
        /// <param name="jwt">JSON Web Token</param>
        /// <param name="renameTermUpdateRequest">Rename term which should be renamed</param>
        /// <returns>All RenameTerms</returns>
        public async Task<RenameTermsResponse> RenameRenameTerm(string jwt, RenameTermUpdateRequest renameTermUpdateRequest)
        {
            if (!(await HasConnection())) // no connection
            {
                return new RenameTermsResponse
                {
                    Status = HttpStatusCode.ServiceUnavailable
                };
            }

            // get http response 
            var httpResponse = await GetHttpResponse(ApiEndpoint.RenameTermsUpdate, renameTermUpdateRequest, jwt);

            var response = await _responseService.GetResponse<RenameTermsResponse>(httpResponse, typeof(RenameTermsResponse), typeof(Dictionary<string, string>));

            return response.Status == HttpStatusCode.OK ? await GetAllRenameTerms(jwt) : response;
        }

        #endregion
        #region Rag users

        /// <summary>
        /// Gets the password of a RAG user.
        /// </summary>
        /// <param name="jwt">JSON Web Token</param>
        /// <param name="ragUserName">Name of the RAG user</param>
        /// <returns>RAG user password</returns>
        public async Task<RagUserPasswordResponse> GetRagUserPassword(string jwt, string ragUserName)
        {
            if (!(await HasConnection())) // no connection
            {
                return new RagUserPasswordResponse
                {
                    Status = HttpStatusCode.ServiceUnavailable
                };
            }

            // This reply is handled by the dedicated parser. Only 400 fills Error, and a 401 or
            // 500 returns with Status only.
            var httpResponse = await GetHttpResponse(ApiEndpoint.RagUserPassword, ragUserName, jwt);
            var response = await _responseService.GetRagUserPasswordResponse(httpResponse);

            return response;
        }
        #endregion

        #region Notary prefix

        /// <summary>
        /// Gets all NotaryPrefixes.
        /// </summary>
        /// <param name="jwt">JSON Web Token</param>
        /// <returns>All NotaryPrefixes</returns>
        public async Task<NotaryPrefixesResponse> GetNotaryPrefixes(string jwt)
        {
            if (!(await HasConnection())) // no connection
            {
                return new NotaryPrefixesResponse
                {
                    Status = HttpStatusCode.ServiceUnavailable
                };
            }

            var url = _urlBuilder.GetUrl(ApiEndpoint.NotaryPrefixes);
            var request = HttpHelper.CreateHttpRequestMessage(url, jwt);
            var httpResponse = await _httpClient.SendAsync(request);

            // On OK the body must be a JSON array of strings.
            var response = await _responseService.GetResponse<NotaryPrefixesResponse>(httpResponse, typeof(NotaryPrefixesResponse), typeof(List<string>));

            return response;
        }
        #endregion
        #endregion
        #region Logging

        /// <summary>
        /// Gets the given log files packed as zip.
        /// </summary>
        /// <param name="jwt">JSON Web Token</param>
        /// <param name="files">Log files with their names</param>
        /// <returns>Zip archive of the log files</returns>
        public async Task<DownloadLogsResponse> GetLogFilesZip(string jwt, List<Tuple<byte[], string>> files)
        {
            if (!(await HasConnection())) // no connection
            {
                return new DownloadLogsResponse
                {
                    Status = HttpStatusCode.ServiceUnavailable
                };
            }

            var url = _urlBuilder.GetUrl(ApiEndpoint.DownloadLogs);
            // The files are sent as the request body. The server packs them and returns the
            // archive.
            var request = HttpHelper.CreateHttpRequestMessage(url, files, jwt);
            var httpResponse = await _httpClient.SendAsync(request);

            // The archive arrives as a byte array, so Json.NET expects a base64 JSON string.
            var response = await _responseService.GetResponse<DownloadLogsResponse>(httpResponse, typeof(DownloadLogsResponse), typeof(byte[]));

            return response;
        }
        #endregion

        #region RegisterNumber

        /// <summary>
        /// Gets all ReferenceNumberSeparators.
        /// </summary>
        /// <param name="jwt">JSON Web Token</param>
        /// <returns>All ReferenceNumberSeparators</returns>
        public async Task<ReferenceNumberSeparatorsResponse> GetReferenceNumberSeparators(string jwt)
        {
            if (!(await HasConnection())) // no connection
            {
                return new ReferenceNumberSeparatorsResponse
                {
                    Status = HttpStatusCode.ServiceUnavailable
                };
            }

            var url = _urlBuilder.GetUrl(ApiEndpoint.RegisterNumberSeparators);
            var request = HttpHelper.CreateHttpRequestMessage(url, jwt);
            var httpResponse = await _httpClient.SendAsync(request);

            // On OK the body must be a JSON array that deserializes to a list of char.
            var response = await _responseService.GetResponse<ReferenceNumberSeparatorsResponse>(httpResponse, typeof(ReferenceNumberSeparatorsResponse), typeof(List<char>));

            return response;
        }
        #endregion
        #region Helpers

        /// <summary>
        /// Shared send path for the endpoints that pass content with a JWT. It always uses the
        /// default-timeout client.
        /// </summary>
        private async Task<HttpResponseMessage> GetHttpResponse(ApiEndpoint apiEndpoint, object requestContent, string jwt)
        {
            var url = _urlBuilder.GetUrl(apiEndpoint);
            var request = HttpHelper.CreateHttpRequestMessage(url, requestContent, jwt);
            return await _httpClient.SendAsync(request);
        }
        
        #endregion
    }
}
