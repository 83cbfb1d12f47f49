// Stand-in of the engine's web requests, WWWForm and DownloadHandler: real HTTP. The scripts name the
// game's site; the setting GAME_SERVER (or UnityWebRequest.server) points those addresses at a server
// of this machine, such as stubs/WebServer. Without it the requests fail as they do offline.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string name, string value) { fields.Add(new KeyValuePair<string, string>(name, value)); }
        public void AddField(string name, int value) { AddField(name, value.ToString()); }

        public byte[] data => new FormUrlEncodedContent(fields).ReadAsByteArrayAsync().Result;
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly string[] sites = { "https://www.game-site.example", "https://game-site.example" };
        /// <summary>
        /// Every request gives up after ten seconds, unlike Unity, where a request has no timeout
        /// unless one is set.
        /// </summary>
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>Setting: the base address (http://127.0.0.1:PORT) that takes the place of the game's site.</summary>
        public static string server = Environment.GetEnvironmentVariable("GAME_SERVER");

        readonly HttpRequestMessage request;
        HttpResponseMessage response;

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }

        UnityWebRequest(HttpMethod method, string url)
        {
            string site = sites.FirstOrDefault(url.StartsWith);
            if (site != null && !string.IsNullOrEmpty(server)) url = server.TrimEnd('/') + url.Substring(site.Length);
            request = new HttpRequestMessage(method, url);
        }

        public static UnityWebRequest Get(string url) => new UnityWebRequest(HttpMethod.Get, url);

        public static UnityWebRequest Post(string url, WWWForm form)
        {
            var www = new UnityWebRequest(HttpMethod.Post, url);
            www.request.Content = new ByteArrayContent(form.data);
            www.request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
            return www;
        }

        public void SetRequestHeader(string name, string value) { request.Headers.TryAddWithoutValidation(name, value); }

        /// <summary>
        /// HttpClient keeps content headers such as Content-Type and Content-Length on the response
        /// content, not in these headers, so this gives null for them, unlike Unity.
        /// </summary>
        public string GetResponseHeader(string name) =>
            response != null && response.Headers.TryGetValues(name, out var values) ? string.Join(", ", values) : null;

        /// <summary>Sends the request; the operation is done when the answer, or the failure, is in.</summary>
        public AsyncOperation Send()
        {
            var op = new WebOperation();
            if (request.RequestUri.Host.EndsWith("game-site.example"))
            {
                Fail("Cannot resolve destination host");
                op.done = true;
                return op;
            }
            Task.Run(async () =>
            {
                try
                {
                    response = await client.SendAsync(request);
                    downloadHandler.text = await response.Content.ReadAsStringAsync();
                    isHttpError = (int)response.StatusCode >= 400;
                    if (isHttpError) error = "HTTP/1.1 " + (int)response.StatusCode;
                }
                catch (Exception e)
                {
                    Fail(e.Message);
                }
                op.done = true;
            });
            return op;
        }

        void Fail(string message)
        {
            isNetworkError = true;
            error = message;
        }

        public void Dispose() { response?.Dispose(); }

        class WebOperation : AsyncOperation
        {
            internal volatile bool done;

            public override bool isDone => done;
        }
    }
}
