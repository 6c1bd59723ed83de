// Stand-in for the content server as System.Net.WebRequest reaches it (no such server headless): its URLs answer from the content folder, as UnityWebRequest's do.
using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;

namespace UnityEngine.Networking
{
#pragma warning disable SYSLIB0014
    /// <summary>Registered for the content server root as the stand-in assembly loads, so code that asks WebRequest (e.g. a record's file size) finds it.</summary>
    sealed class ContentServerWebRequest : WebRequest, IWebRequestCreate
    {
        [ModuleInitializer]
        internal static void Register() => RegisterPrefix(UnityWebRequest.ContentServerRoot, new ContentServerWebRequest(null));

        readonly Uri uri;
        ContentServerWebRequest(Uri uri) { this.uri = uri; }
        WebRequest IWebRequestCreate.Create(Uri uri) => new ContentServerWebRequest(uri);

        public override Uri RequestUri => uri;
        public override string Method { get; set; } = "GET";
        public override WebHeaderCollection Headers { get; set; } = new WebHeaderCollection();
        public override int Timeout { get; set; } = 100000;
        public override ICredentials Credentials { get; set; }
        public override IWebProxy Proxy { get; set; }

        public override WebResponse GetResponse()
        {
            string path = UnityWebRequest.ContentPath(uri.AbsoluteUri);
            if (!File.Exists(path) && !Directory.Exists(path)) throw new WebException("The remote server returned an error: (404) Not Found.", WebExceptionStatus.ProtocolError);
            return new Response(uri, path, Method == "HEAD");
        }

        sealed class Response : WebResponse
        {
            readonly string path;
            readonly bool head;
            public Response(Uri uri, string path, bool head)
            {
                ResponseUri = uri; this.path = path; this.head = head;
                ContentLength = UnityWebRequest.Size(path);
                Headers.Set("Content-Length", ContentLength.ToString());
            }
            public override Uri ResponseUri { get; }
            public override long ContentLength { get; set; }
            public override string ContentType { get; set; } = "application/octet-stream";
            public override WebHeaderCollection Headers { get; } = new WebHeaderCollection();
            public override Stream GetResponseStream() => !head && File.Exists(path) ? File.OpenRead(path) : Stream.Null;
        }
    }
#pragma warning restore SYSLIB0014
}
