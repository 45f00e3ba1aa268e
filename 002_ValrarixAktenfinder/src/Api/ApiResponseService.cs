using NLog;
using Valrarix.Aktenfinder.Models;
using Valrarix.Components.DependencyInjection;
using Valrarix.DataTransfer.Models;
using Valrarix.DataTransfer.Models.DTOs;
using Valrarix.Aktenfinder.Util;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Valrarix.Aktenfinder.Api
{
    /// <summary>
    /// Turns raw HTTP replies from the document server into typed response objects. Status is
    /// always copied from the reply, and the body is read only for the status codes each method
    /// handles. Any other code leaves Result and Error unset.
    /// </summary>
    public class ApiResponseService
    {
        /// <summary>
        /// Creates a login response object by evaluating the httpResponse.
        /// </summary>
        /// <returns>A LoginResponse</returns>
        public async Task<LoginResponse> GetLoginResponse(HttpResponseMessage httpResponse)
        {
            LoginResponse loginResponse = new LoginResponse
            {
                Status = httpResponse.StatusCode
            };

            if (httpResponse.StatusCode == HttpStatusCode.OK)
            {
                // On OK the whole body is taken as the token string with no JSON parsing, so a
                // quoted JSON string would keep its quotes.
                loginResponse.Token = await httpResponse.Content.ReadAsStringAsync();
            }
            else if (httpResponse.StatusCode == HttpStatusCode.BadRequest ||
                     httpResponse.StatusCode == HttpStatusCode.InternalServerError ||
                     httpResponse.StatusCode == HttpStatusCode.Unauthorized)
            {
                var responseString = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                // A 400, 401 or 500 body must be an Error JSON object. A body that does not parse
                // throws to the caller, because this method has no catch.
                loginResponse.Error = Newtonsoft.Json.JsonConvert.DeserializeObject<Error>(responseString);
            }

            return loginResponse;
        }

        public async Task<AssignResponse> GetAssignResponse(AssignDto dto, HttpResponseMessage httpResponse)
        {
            AssignResponse response = new AssignResponse
            {
                Status = httpResponse.StatusCode
            };

            if (response.Status == HttpStatusCode.OK)
            {
                var responseString = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                // The deserialized object replaces the one built above. Status is then whatever
                // the JSON holds, not the HTTP status code, and a null or empty body leaves
                // response null.
                response = Newtonsoft.Json.JsonConvert.DeserializeObject<AssignResponse>(responseString);
            }
            else
            {
                try
                {
                    // Non-OK bodies are tried as AssignResponse JSON first. A parse exception or an
                    // empty body falls back to the HTTP status code and reason phrase.
                    var responseString = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var parsed = Newtonsoft.Json.JsonConvert.DeserializeObject<AssignResponse>(responseString);
                    if (parsed == null)
                    {
                        throw new Newtonsoft.Json.JsonSerializationException("Empty response body.");
                    }
                    response = parsed;
                }
                catch
                {
                    response.Status = httpResponse.StatusCode;
                    response.Error = new Error
                    {
                        Message = httpResponse.ReasonPhrase
                    };
                }
            }

            // Logging runs for every outcome that reaches here, including the fallback and a
            // possibly null response. It pairs with LogImportStarted in ApiCall.Assign.
            LoggingService.LogImportFinished(dto, response);

            return response;
        }

        public async Task<RagUserPasswordResponse> GetRagUserPasswordResponse(HttpResponseMessage httpResponse)
        {
            RagUserPasswordResponse ragUserPasswordResponse = new RagUserPasswordResponse
            {
                Status = httpResponse.StatusCode
            };

            if (httpResponse.StatusCode == HttpStatusCode.OK)
            {
                // As with login, an OK body is taken raw as the password string.
                ragUserPasswordResponse.Result = await httpResponse.Content.ReadAsStringAsync();
            }
            else if (httpResponse.StatusCode == HttpStatusCode.BadRequest)
            {
                var responseString = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                ragUserPasswordResponse.Error = Newtonsoft.Json.JsonConvert.DeserializeObject<Error>(responseString);
            }

            return ragUserPasswordResponse;
        }

        /// <summary>
        /// Creates a general response object by resolving the given types dynamically.
        /// A general response object is not part of Aktenfinder but must contain the following properties: Status (HttpStatusCode), Result and Error.
        /// </summary>
        /// <typeparam name="T">Type of the desired results object</typeparam>
        /// <param name="httpResponse">HTTP response from the rest api</param>
        /// <param name="responseType">Type of the resolved response class</param>
        /// <param name="resultType">Type the result should be, if null no result is read</param>
        public async Task<T> GetResponse<T>(HttpResponseMessage httpResponse, Type responseType, Type resultType = null)
        {
            // Works on any response type by reflection. The type needs a settable Status, a Result
            // when resultType is given, and an Error for 400 or 500 replies. Anything that fails
            // is logged and rethrown.
            try
            {
                // create general response (class defined in Api package)
                var response = Activator.CreateInstance(responseType);

                // set status code (only default genralized response)
                var statusCode = responseType.GetProperty("Status");
                // A response type without a Status property is rejected here, before the body is
                // read.
                if (statusCode == null)
                {
                    throw new ArgumentNullException(nameof(statusCode));
                }
                statusCode.SetValue(response, httpResponse.StatusCode);

                // With no resultType the OK body is ignored. For example,
                // UpdateLastCheckedMailDate only needs the status code.
                if (httpResponse.StatusCode == HttpStatusCode.OK && resultType != null) // response expected
                {
                    var result = responseType.GetProperty("Result");
                    if (result == null)
                    {
                        throw new ArgumentNullException(nameof(result));
                    }
                    // The body is deserialized to resultType and must be assignable to the Result
                    // property, or SetValue throws.
                    result.SetValue(response, Newtonsoft.Json.JsonConvert.DeserializeObject(await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false), resultType));
                }
                else if (httpResponse.StatusCode == HttpStatusCode.BadRequest || 
                         httpResponse.StatusCode == HttpStatusCode.InternalServerError)// error expected
                {
                    var error = responseType.GetProperty("Error");
                    if (error == null)
                    {
                        throw new ArgumentNullException(nameof(error));
                    }
                    // Only 400 and 500 fill Error. A 401, 404 or other code returns with Status
                    // only.
                    error.SetValue(response, Newtonsoft.Json.JsonConvert.DeserializeObject<Error>(await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false)));
                }

                // The cast throws if T does not match responseType. That exception is also logged
                // and rethrown.
                return (T)response;
            }
            catch (Exception ex)
            {
                DI.Resolve<ILogger>().Error(ex, $"Error evaluating httpResponse for responseType '{responseType}' with resultType '{resultType}'.");
                throw;
            }
        }
    }
}
