/*
 * Wraps an HttpClient bound to the service's base address and exposes the license lookup, connect,
 * file-change info and file upload requests. Each request goes through Get, Post or PostFile,
 * which log the full address and turn non-success statuses into exceptions, with Get alone
 * treating 404 as a null result. Upload progress from the message handler is forwarded to the
 * optional callback given at construction.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Handlers;
using System.Threading.Tasks;
using Edison.CommonTypes;
using Edison.Helpers.IOHelpersNs;
using Edison.Helpers.JsonNETHelpersNs;
using EWPClient;
using log4net;

namespace SsoAPIClient
{
    public class SsoApi
    {
        private readonly HttpClient _client;
        private readonly Action<int> _progressCallback;
        private readonly ILog _log;

        public string HostUrl { get; set; }

        /// <summary>
        /// Only send progress is hooked, so the callback tracks request bodies such as the uploaded
        /// file, not downloads.
        /// </summary>
        public SsoApi(ILog log, string host, Action<int> progressCallback = null)
        {
            this._log = log;
            this.HostUrl = host;
            _progressCallback = progressCallback;
            var handler = new ProgressMessageHandler(new HttpClientHandler());
            handler.HttpSendProgress += (object e, HttpProgressEventArgs args) =>
            {
                _progressCallback?.Invoke(args.ProgressPercentage);
            };

            _client = new HttpClient(handler);

            // These ServicePointManager settings are process-wide and are reapplied by every new
            // instance.
            ServicePointManager.DefaultConnectionLimit = 1000;
            ServicePointManager.Expect100Continue = false;
            // Relative request paths resolve against this address, so it needs a trailing slash;
            // without one the host's last path segment would be replaced. The logs likewise join
            // HostUrl and the path directly.
            _client.BaseAddress = new Uri(host);
            _client.Timeout = TimeSpan.FromMinutes(2);
            _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        public async Task<LicenseResponse> GetLicenseInfo(string licensnr)
        {
            return await Get<LicenseResponse>("license/" + licensnr);
        }

        public async Task Connect(string licensnr, string email)
        {
            await Post("connect/" + licensnr + "?email=" + WebUtility.UrlEncode(email));
        }

        /// <summary>
        /// Any failure, including an HTTP error status, becomes null, so a missing record and a
        /// failed request look the same to callers; yearStart goes into the path through its
        /// ToString.
        /// </summary>
        public async Task<FilförändringInfos> TryGetFilforandringInfos(string licensnr, string kortnamn, Manad yearStart)
        {
            FilförändringInfos result;
            try
            {
                result = await Get<FilförändringInfos>(String.Format("arkiverade-filers-filforandringinfos/{0}/{1}/{2}", licensnr, WebUtility.UrlEncode(kortnamn), yearStart));
            }
            catch (Exception)
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// A success status deserializes the body into T, 404 returns null, and any other status
        /// throws with the numeric code and reason phrase, for example "HTTP response 500 -
        /// Internal Server Error".
        /// </summary>
        public async Task<T> Get<T>(string requestUri) where T:class,new()
        {
            _log.Info("GET " + HostUrl + requestUri);
            // ResponseHeadersRead returns once the headers arrive, so the body is read only for
            // successful responses.
            HttpResponseMessage response = await _client.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(true);
            if(response.IsSuccessStatusCode)
            {
                return JsonNETHelpers.Deserialisera<T>(await response.Content.ReadAsStringAsync());
            }
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            throw new Exception(String.Format("HTTP response {0} - {1}", (int)response.StatusCode, response.ReasonPhrase));   
        }

        public async Task Post(string requestUri)
        {
            _log.Info("POST " + HostUrl + requestUri);
            // The POST carries no body; only the status code is checked.
            var response = await _client.PostAsync(requestUri, null);
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(String.Format("HTTP response {0} - {1}", (int)response.StatusCode, response.ReasonPhrase));   
            }
        }      

        public async Task PostFile(string requestUri, string filename)
        {
            _log.Info("POST " + HostUrl + requestUri + "  content: File '" + filename + "'");
            // FileShare.Read lets other readers open the archive while it is streamed, and the
            // using blocks close it after the response arrives.
            using (var fileContent = new System.IO.FileStream(
                filename,
                System.IO.FileMode.Open,
                System.IO.FileAccess.Read,
                System.IO.FileShare.Read)
                )
            {
                using (var content = new StreamContent(fileContent))
                {
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                    System.Diagnostics.Trace.WriteLine("POST req.");
                    var response = await _client.PostAsync(requestUri, content);
                    System.Diagnostics.Trace.WriteLine(response.IsSuccessStatusCode.ToString());
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception(String.Format("HTTP response {0} - {1}", (int)response.StatusCode, response.ReasonPhrase));
                    }
                }
            }
        }
    }
}
