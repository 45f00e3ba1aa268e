using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Valrarix.Aktenfinder.Api {
    /// <summary>
    /// Builds POST requests with JSON bodies and the token placed directly in the Authorization
    /// header.
    /// </summary>
    public static class HttpHelper {
        /// <summary>
        /// Return byte array to be used with an <see cref="HttpContent"/> object.
        /// </summary>
        /// <param name="input">JSON string to convert to byte array.</param>
        public static ByteArrayContent GetByteArrayForJson(string input) {
            // Whitespace-only input is rejected as well as null and empty.
            if (string.IsNullOrWhiteSpace(input))
                throw new ArgumentException("input must not be empty.");

            byte[] buffer = Encoding.UTF8.GetBytes(input);
            var byteArrayContent = new ByteArrayContent(buffer);
            // The content type is set without a charset, even though the bytes are UTF-8.
            byteArrayContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            return byteArrayContent;
        }

        /// <summary>
        /// Create http request message for the given url and content. The content will be serialized to JSON.
        /// </summary>
        /// <param name="url">The target URL.</param>
        /// <param name="content">The object to be sent. Will be serialized to JSON.</param>
        /// <param name="jwt">API Authorization Token.</param>
        public static HttpRequestMessage CreateHttpRequestMessage(string url, object content, string jwt) {
            CheckParameters(url, jwt);
            if (content == null)
                throw new ArgumentNullException("content");
            var message = new HttpRequestMessage {
                Method = HttpMethod.Post,
                RequestUri = new Uri(url),
                Content = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json")
            };
            // The token becomes the whole header value with no scheme prefix, so it must already
            // carry any prefix the server expects.
            message.Headers.Authorization = new AuthenticationHeaderValue(jwt);
            return message;
        }

        /// <summary>
        /// Create http request message for the given url and string content. The content will be serialized to JSON.
        /// </summary>
        /// <param name="url">The target URL.</param>
        /// <param name="content">The string to be sent. Will be serialized to JSON.</param>
        /// <param name="jwt">API Authorization Token.</param>
        public static HttpRequestMessage CreateHttpRequestMessage(string url, string content, string jwt) {
            CheckParameters(url, jwt);
            if (string.IsNullOrWhiteSpace(content))
                throw new ArgumentException("content must not be empty.");
            var message = new HttpRequestMessage {
                Method = HttpMethod.Post,
                RequestUri = new Uri(url),
                Content = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json")
            };
            message.Headers.Authorization = new AuthenticationHeaderValue(jwt);
            return message;
        }

        /// <summary>
        /// Create http request message for the given url. No content will be set.
        /// </summary>
        /// <param name="url">The target URL.</param>
        /// <param name="jwt">API Authorization Token.</param>
        public static HttpRequestMessage CreateHttpRequestMessage(string url, string jwt) {
            CheckParameters(url, jwt);
            var message = new HttpRequestMessage {
                Method = HttpMethod.Post,
                RequestUri = new Uri(url)
            };
            message.Headers.Authorization = new AuthenticationHeaderValue(jwt);
            return message;
        }

        /// <summary>
        /// Sends no Authorization header and no body.
        /// </summary>
        public static HttpRequestMessage CreateHttpRequestMessage(string url) {
            // This resolves to the single-argument overload, which checks the value under the name
            // "jwt". An empty url therefore reports "jwt must not be empty."
            CheckParameters(url);
            var message = new HttpRequestMessage {
                Method = HttpMethod.Post,
                RequestUri = new Uri(url)
            };
            return message;
        }

        /// <summary>
        /// Public single-argument check that only tests for null or whitespace.
        /// </summary>
        public static void CheckParameters(string jwt) {
            if (string.IsNullOrWhiteSpace(jwt))
                throw new ArgumentException("jwt must not be empty.");
        }

        private static void CheckParameters(string url, string jwt) {
            if (string.IsNullOrWhiteSpace(url))
                throw new ArgumentException("url must not be empty.");
            if (string.IsNullOrWhiteSpace(jwt))
                throw new ArgumentException("jwt must not be empty.");
        }
    }
}
