// The web server's part for the example site (what IIS does for DNN): listens on 127.0.0.1 and hands
// each request to ASP.NET through System.Web.Hosting, in the site's own application domain.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace ExampleHost
{
    public static class Program
    {
        /// <summary>
        /// The port comes from the first argument when one is given, and int.Parse throws on
        /// anything that isn't a number. With no arguments the port is 8080. The site folder is the
        /// parent of the executable's folder.
        /// </summary>
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            // For example, a BaseDirectory of C:\site\bin\ combined with ".." and normalized by
            // GetFullPath gives C:\site.
            var siteFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
            using (var server = Server.Start(siteFolder, port))
            {
                Console.WriteLine("Serving " + siteFolder + " at " + server.Url);
                // Listen runs on a background thread, which does not keep the process alive by
                // itself. This foreground sleep does, so the using block is never left while the
                // server runs.
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }

    /// <summary>Listens on 127.0.0.1:port and passes each request to the site's application domain.</summary>
    public sealed class Server : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// This is a proxy to the SiteHost in the site's application domain. Start assigns it
        /// before the listener starts, so Serve never sees it null.
        /// </summary>
        private SiteHost site;

        /// <summary>
        /// The URL ends in '/' because HttpListener only accepts prefixes that end with a slash.
        /// </summary>
        public string Url { get; private set; }

        public static Server Start(string siteFolder, int port)
        {
            var server = new Server { Url = "http://127.0.0.1:" + port + "/" };
            // CreateApplicationHost builds a new application domain rooted at siteFolder under the
            // virtual path "/" and returns a proxy to a SiteHost created there. SiteHost's
            // assembly has to be loadable from that site, for example from its bin folder.
            server.site = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", siteFolder);
            server.listener.Prefixes.Add(server.Url);
            // The listener starts only after the site domain exists, so every request accepted
            // already has a site to go to.
            server.listener.Start();
            new Thread(server.Listen) { IsBackground = true }.Start();
            return server;
        }

        /// <summary>
        /// GetContext blocks until a request arrives. Once Dispose closes the listener, the blocked
        /// call throws and the loop returns, which ends this thread.
        /// </summary>
        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                // Each request is served on a thread-pool thread, so a slow page does not hold up
                // accepting the next one.
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            try
            {
                // Mono's listener has already answered a POST or PUT with no length (411) and closed the response.
                context.Response.StatusCode = 200;
            }
            catch (ObjectDisposedException)
            {
                // The response is already closed, so there is nothing left to send.
                return;
            }

            var request = context.Request;
            byte[] body;
            // The whole body is buffered into one array before the call crosses into the site
            // domain. WorkerRequest then reports it as fully preloaded.
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }
            var headers = request.Headers.AllKeys.SelectMany(k => new[] { k, request.Headers[k] }).ToArray();
            // The leading '?' is dropped, so "?tabid=1" becomes "tabid=1" and an empty query stays
            // "". This call blocks until the site finishes the request or Process stops waiting.
            var reply = site.Process(request.HttpMethod, request.Url.AbsolutePath, request.Url.Query.TrimStart('?'), headers, body, request.Url.Host, request.Url.Port);
            var response = context.Response;
            response.StatusCode = reply.Status;
            // reply.Headers holds name and value pairs, so i steps by 2 and i + 1 is the value.
            for (var i = 0; i < reply.Headers.Length; i += 2)
            {
                // Content-Length is not copied across. How the body written below is framed is
                // left to the listener.
                if (reply.Headers[i].Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                // Content-Type goes through the ContentType property, and every other header is
                // added as it came.
                if (reply.Headers[i].Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) response.ContentType = reply.Headers[i + 1];
                else response.AddHeader(reply.Headers[i], reply.Headers[i + 1]);
            }
            response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            // Close sends what was written and ends the response.
            response.Close();
        }

        public void Dispose()
        {
            // Closing the listener makes the blocked GetContext in Listen throw, which stops the
            // accept loop.
            listener.Close();
        }
    }

    /// <summary>
    /// Being Serializable, a Reply is copied by value when it comes back from the site domain,
    /// rather than being reached through a proxy.
    /// </summary>
    [Serializable]
    public class Reply
    {
        public int Status = 200;
        /// <summary>
        /// Empty arrays, not null, so the header loop and the body write in Serve work even when
        /// nothing was set.
        /// </summary>
        public string[] Headers = new string[0];
        public byte[] Body = new byte[0];
    }

    /// <summary>Lives in the site's application domain and runs requests through HttpRuntime.</summary>
    public class SiteHost : MarshalByRefObject
    {
        /// <summary>
        /// Returning null gives the remoting proxy an unlimited lease. Without it, the proxy held
        /// by Server could expire while the server sits idle.
        /// </summary>
        public override object InitializeLifetimeService() => null;

        public Reply Process(string verb, string path, string query, string[] headers, byte[] body, string host, int port)
        {
            var worker = new WorkerRequest(verb, path, query, headers, body, host, port);
            // ProcessRequest can finish the request after it returns, so completion is signalled
            // through Done.
            HttpRuntime.ProcessRequest(worker);
            // If 100 seconds pass without EndOfRequest, the reply is built from whatever status,
            // headers and body have arrived so far.
            worker.Done.WaitOne(TimeSpan.FromSeconds(100));
            return worker.Reply();
        }
    }

    internal class WorkerRequest : SimpleWorkerRequest
    {
        private readonly string verb, path, query, host;
        private readonly int port;
        private readonly byte[] body;
        /// <summary>
        /// Header names are matched ignoring case. When a name occurs twice, the later value wins.
        /// </summary>
        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Response headers are stored flat as name, value, name, value, which is the same layout
        /// Serve reads.
        /// </summary>
        private readonly List<string> responseHeaders = new List<string>();
        private readonly MemoryStream output = new MemoryStream();
        /// <summary>
        /// The status stays 200 unless the runtime calls SendStatus.
        /// </summary>
        private int status = 200;
        public readonly ManualResetEvent Done = new ManualResetEvent(false);

        public WorkerRequest(string verb, string path, string query, string[] headers, byte[] body, string host, int port)
            : base(path.TrimStart('/'), query, null)
        {
            this.verb = verb; this.path = path; this.query = query; this.body = body; this.host = host; this.port = port;
            for (var i = 0; i < headers.Length; i += 2) requestHeaders[headers[i]] = headers[i + 1];
        }

        public Reply Reply() => new Reply { Status = status, Headers = responseHeaders.ToArray(), Body = output.ToArray() };

        public override string GetHttpVerbName() => verb;
        public override string GetUriPath() => path;
        // Mono's SimpleWorkerRequest takes what follows the page's first '/' as path info: the whole path is the file.
        public override string GetFilePath() => path;
        public override string GetPathInfo() => "";
        /// <summary>
        /// For example, the path /Portals/a.css maps to AppDomainAppPath combined with Portals and
        /// a.css, using the platform's separator.
        /// </summary>
        public override string GetFilePathTranslated() => Path.Combine(HttpRuntime.AppDomainAppPath, path.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        public override string GetQueryString() => query;
        /// <summary>
        /// For example, /Default.aspx with the query tabid=1 gives /Default.aspx?tabid=1, and an
        /// empty query gives just /Default.aspx.
        /// </summary>
        public override string GetRawUrl() => string.IsNullOrEmpty(query) ? path : path + "?" + query;
        public override string GetServerName() => host;
        public override int GetLocalPort() => port;
        public override string GetLocalAddress() => "127.0.0.1";
        public override string GetRemoteAddress() => "127.0.0.1";
        /// <summary>
        /// The runtime's header index is turned back into a name, then looked up in the request
        /// headers.
        /// </summary>
        public override string GetKnownRequestHeader(int index) =>
            requestHeaders.TryGetValue(GetKnownRequestHeaderName(index), out var value) ? value : null;
        public override string GetUnknownRequestHeader(string name) => requestHeaders.TryGetValue(name, out var value) ? value : null;
        /// <summary>
        /// Unknown headers are those whose names have no known-header index.
        /// </summary>
        public override string[][] GetUnknownRequestHeaders() =>
            requestHeaders.Where(h => GetKnownRequestHeaderIndex(h.Key) < 0).Select(h => new[] { h.Key, h.Value }).ToArray();
        public override byte[] GetPreloadedEntityBody() => body;
        public override int GetPreloadedEntityBodyLength() => body.Length;
        public override bool IsEntireEntityBodyIsPreloaded() => true;
        /// <summary>
        /// The body is entirely preloaded, so nothing is ever left to read here.
        /// </summary>
        public override int ReadEntityBody(byte[] buffer, int size) => 0;
        /// <summary>
        /// Only the code is kept; the status description is dropped.
        /// </summary>
        public override void SendStatus(int statusCode, string statusDescription) => status = statusCode;
        /// <summary>
        /// Known headers come in by index and are stored by their names.
        /// </summary>
        public override void SendKnownResponseHeader(int index, string value) => responseHeaders.AddRange(new[] { GetKnownResponseHeaderName(index), value });
        public override void SendUnknownResponseHeader(string name, string value) => responseHeaders.AddRange(new[] { name, value });
        public override void SendResponseFromMemory(byte[] data, int length) => output.Write(data, 0, length);
        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var file = File.OpenRead(filename))
            {
                file.Seek(offset, SeekOrigin.Begin);
                // A negative length means the rest of the file. For example, a 1000-byte file at
                // offset 200 gives an 800-byte buffer.
                var buffer = new byte[length < 0 ? file.Length - offset : length];
                var read = file.Read(buffer, 0, buffer.Length);
                // Only the bytes the single Read call returned are written.
                output.Write(buffer, 0, read);
            }
        }
        /// <summary>
        /// Nothing is flushed here, because all output stays in memory until Reply.
        /// </summary>
        public override void FlushResponse(bool finalFlush) { }
        /// <summary>
        /// Setting Done releases the wait in Process.
        /// </summary>
        public override void EndOfRequest() => Done.Set();
    }
}
