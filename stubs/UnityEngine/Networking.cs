// Stand-in of the engine's web requests, WWWForm and DownloadHandler. For now they only compile:
// every request fails as it does offline (isNetworkError).
using System.Collections.Generic;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string name, string value) { fields.Add(new KeyValuePair<string, string>(name, value)); }
        public void AddField(string name, int value) { AddField(name, value.ToString()); }

        public byte[] data => System.Text.Encoding.UTF8.GetBytes(string.Join("&", fields.ConvertAll(f =>
            System.Uri.EscapeDataString(f.Key) + "=" + System.Uri.EscapeDataString(f.Value))));
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class UnityWebRequest : System.IDisposable
    {
        public string url { get; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }

        UnityWebRequest(string url) { this.url = url; }

        public static UnityWebRequest Get(string url) => new UnityWebRequest(url);
        public static UnityWebRequest Post(string url, WWWForm form) => new UnityWebRequest(url);

        public void SetRequestHeader(string name, string value) { }
        public string GetResponseHeader(string name) => null;

        public AsyncOperation Send()
        {
            isNetworkError = true;
            error = "Cannot connect to destination host";
            return new AsyncOperation();
        }

        public void Dispose() { }
    }
}
