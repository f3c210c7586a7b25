/*
 * Stand-in for the Dropbox.Api library, which no package registry serves here. It holds only the
 * members that the Dropbox plug-in calls, in the shapes that its calls use, and does the real
 * Dropbox API v2 requests over HTTP. The two hosts are settings read from HKCU
 * Software\Talretec\CloudStorage (DropboxApiUrl, DropboxContentUrl), defaulting to Dropbox's.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dropbox.Api.Files;
using Dropbox.Api.Users;

namespace Dropbox.Api
{
    public class DropboxClient : IDisposable
    {
        private readonly HttpClient http = new HttpClient();
        private readonly string apiUrl;
        private readonly string contentUrl;

        /// <summary>
        /// Requests are sent once with no retry, unlike the SDK's client, which by default retries
        /// rate-limited and server-error requests.
        /// </summary>
        public DropboxClient(string oauth2AccessToken)
        {
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", oauth2AccessToken);
            http.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
            apiUrl = Setting("DropboxApiUrl", "https://api.dropboxapi.com");
            contentUrl = Setting("DropboxContentUrl", "https://content.dropboxapi.com");
            Files = new FilesUserRoutes(this);
            Users = new UsersUserRoutes(this);
        }

        public FilesUserRoutes Files { get; }

        public UsersUserRoutes Users { get; }

        public void Dispose()
        {
            http.Dispose();
        }

        private static string Setting(string name, string defaultValue)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Talretec\CloudStorage"))
            {
                string value = key?.GetValue(name) as string;
                return (string.IsNullOrEmpty(value) ? defaultValue : value).TrimEnd('/');
            }
        }

        // An RPC route on the api host: JSON argument in the body, JSON result.
        internal async Task<JToken> RpcAsync(string route, object arg)
        {
            var content = new StringContent(JsonConvert.SerializeObject(arg), Encoding.UTF8, "application/json");
            using (HttpResponseMessage response = await http.PostAsync(apiUrl + "/2" + route, content).ConfigureAwait(false))
            {
                string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Check(response, text);
                return JToken.Parse(text);
            }
        }

        // A content route: JSON argument in the Dropbox-API-Arg header, bytes in the body (upload)
        // or in the response with the result in the Dropbox-API-Result header (download).
        internal async Task<HttpResponseMessage> ContentAsync(string route, object arg, Stream body)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, contentUrl + "/2" + route);
            request.Headers.Add("Dropbox-API-Arg", JsonConvert.SerializeObject(arg,
                new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii }));
            if (body != null)
            {
                request.Content = new StreamContent(body);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            }
            HttpResponseMessage response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                Check(response, await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
            return response;
        }

        internal async Task<JToken> UploadAsync(string route, object arg, Stream body)
        {
            using (HttpResponseMessage response = await ContentAsync(route, arg, body).ConfigureAwait(false))
            {
                return JToken.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
        }

        private static void Check(HttpResponseMessage response, string text)
        {
            if (response.IsSuccessStatusCode)
            {
                return;
            }
            string summary = text;
            try
            {
                summary = (string)JObject.Parse(text)["error_summary"] ?? text;
            }
            catch (JsonException)
            {
            }
            // Every failed status, 401 and 429 included, becomes a plain DropboxException carrying
            // the error summary and status code, whereas the SDK throws subclasses such as
            // AuthException, RateLimitException or an ApiException of the route's error type.
            throw new DropboxException(string.Format("{0} ({1})", summary, (int)response.StatusCode));
        }
    }

    public class DropboxException : Exception
    {
        public DropboxException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Unlike the SDK's interface of this name, this one is not IDisposable and has no
    /// GetContentAsByteArrayAsync or GetContentAsStringAsync.
    /// </summary>
    public interface IDownloadResponse<T>
    {
        T Response { get; }

        Task<Stream> GetContentAsStreamAsync();
    }
}

namespace Dropbox.Api.Users
{
    public class FullAccount
    {
        public string Email { get; internal set; }
    }

    public class UsersUserRoutes
    {
        private readonly DropboxClient client;

        internal UsersUserRoutes(DropboxClient client)
        {
            this.client = client;
        }

        public async Task<FullAccount> GetCurrentAccountAsync()
        {
            JToken result = await client.RpcAsync("/users/get_current_account", null).ConfigureAwait(false);
            return new FullAccount { Email = (string)result["email"] };
        }
    }
}
