// Stand-in for UnityEngine.Networking.UnityWebRequest (engine host not available headless): file:// URLs and local paths for real, the app's content server mapped to a local folder (env SELLATRO_CONTENT), other hosts unreachable.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        /// <summary>Root of the content server the app downloads from (CS_GlobalConst.__SERVER_ROOT__).</summary>
        public const string ContentServerRoot = "https://content-server.example/";

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";

        readonly Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler) : this(url, method) { this.downloadHandler = downloadHandler; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer());
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);

        /// <summary>Runs the request; the returned operation is done, so a coroutine yielding it goes on next frame.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation(this);
            Execute();
            op.isDone = true;
            return op;
        }

        public string GetResponseHeader(string name) => name != null && responseHeaders.TryGetValue(name, out string v) ? v : null;

        public void Dispose() { }

        /// <summary>Folder that stands for the content server: env SELLATRO_CONTENT, else the first "stubs/content" up from the working directory.</summary>
        public static string ContentFolder
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("SELLATRO_CONTENT");
                if (!string.IsNullOrEmpty(env)) return env;
                for (DirectoryInfo d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent)
                    if (Directory.Exists(Path.Combine(d.FullName, "stubs", "content"))) return Path.Combine(d.FullName, "stubs", "content");
                return Path.Combine("stubs", "content");
            }
        }

        /// <summary>The local file or folder that a content server URL stands for (null for another URL).</summary>
        internal static string ContentPath(string u) => u.StartsWith(ContentServerRoot, StringComparison.OrdinalIgnoreCase)
            ? Path.Combine(ContentFolder, Uri.UnescapeDataString(u.Substring(ContentServerRoot.Length).Split('?', '#')[0])) : null;

        /// <summary>Bytes the server sends for a file, or for a bundle (a folder here) the bytes of its files.</summary>
        internal static long Size(string path) => File.Exists(path) ? new FileInfo(path).Length
            : Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);

        void Execute()
        {
            string path = null, u = url?.Trim() ?? "";
            bool remote = u.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || u.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
            if (ContentPath(u) != null)
                path = ContentPath(u);
            else if (u.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                path = new Uri(u).LocalPath;
            else if (!remote && u.Length > 0)
                path = u;
            if (downloadHandler is DownloadHandlerAssetBundle ab && ab.Cached() is string cached) path = cached;   // no download for a cached version

            if (path == null)
            {
                Fail(Result.ConnectionError, "Cannot connect to destination host");
            }
            // a bundle folder is fetched as a bundle, and a HEAD on the server's bundle answers its size
            else if (File.Exists(path) || Directory.Exists(path) && (downloadHandler is DownloadHandlerAssetBundle || method == kHttpVerbHEAD && ContentPath(u) != null))
            {
                responseCode = 200;
                responseHeaders["Content-Length"] = Size(path).ToString();
                if (method != kHttpVerbHEAD)
                {
                    try { downloadHandler?.Receive(File.Exists(path) ? File.ReadAllBytes(path) : null, path); }
                    catch (Exception ex) { Fail(Result.DataProcessingError, ex.Message); return; }
                }
                result = Result.Success;
            }
            else if (remote)
            {
                responseCode = 404;
                Fail(Result.ProtocolError, "HTTP/1.1 404 Not Found");
            }
            else
            {
                Fail(Result.ConnectionError, "Cannot connect to destination host (no such file: " + path + ")");
            }
        }

        void Fail(Result r, string message)
        {
            result = r;
            error = message;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
    }
}
