/*
 * Caches a password fetched from the API for the current user. On a cache hit it returns the
 * cached value wrapped in an OK response. On a miss it calls the API with the cached JWT and the
 * CurrentUser setting. It caches the result only when the API returns HTTP 200, and returns the
 * API's own response either way. ClearPwdCache empties the cache so the next call fetches again.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Valrarix.Aktenfinder.Api;

namespace Valrarix.Aktenfinder.Util
{
    public static class UserService
    {
        private static string _password = default;
        private static readonly object Lock = new object();

        public async static Task<Models.RagUserPasswordResponse> GetRagUserPasswordReponse()
        {
            bool isNotSet;
            lock (Lock)
            {
                // The default of string is null, so an empty-string password still counts as
                // cached.
                isNotSet = _password == default;
            }

            // The check and the fetch are not under one lock, because a lock cannot span an await,
            // so concurrent callers may each fetch; every successful result overwrites the cache.
            if (isNotSet)
            {
                string jwtAuthToken = TokenCache.GetJwt();
                string ragUserName = Properties.Settings.Default.CurrentUser;

                ApiCall apiCall = new ApiCall(new HttpClient());
                Models.RagUserPasswordResponse response = await apiCall.GetRagUserPassword(jwtAuthToken, ragUserName);

                if (response.Status == HttpStatusCode.OK)
                    SavePassword(response.Result);

                return response;
            }

            lock (Lock)
            {
                // Error is left at its default, since a cached value is only ever stored from a
                // successful response.
                return new Models.RagUserPasswordResponse()
                {
                    Status = HttpStatusCode.OK,
                    Result = _password,
                    Error = default
                };
            }
        }
        public static void ClearPwdCache()
        {
            lock (Lock)
            {
                _password = default;
            }
        }

        private static void SavePassword(string pwd)
        {
            lock (Lock)
            {
                _password = pwd;
            }
        }
    }
}
