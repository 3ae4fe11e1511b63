using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using SelteRo.Common2.IoC;
using SelteRo.Common2.IoC.Web;

namespace SelteRo.Common2.Model.Asp
{
    /// <summary>
    /// Holds a simulated HttpContext for code running outside a live request; dispose it to clear
    /// HttpContext.Current again.
    /// </summary>
    public interface IFakeHttpContext : IDisposable
    {
        void AddHttpHeader(string name, string value);
        void OpenScope();
        string Output { get; }
        IServiceResolver GetScope();
    }

    /// <summary>
    /// Owns HttpContext.Current only when it built the context itself; a wrapped context is never
    /// cleared.
    /// </summary>
    internal class FakeHttpContext : IFakeHttpContext
    {
        private HttpContext httpContext;
        private HttpWorkerRequest workerRequest;
        private HttpRequest httpRequest;
        private HttpResponse httpResponse;
        private StringBuilder outputStringBuilder;
        private TextWriter output;
        private SelteRoHttpContextScopeContextRequestHandler scopeHandler;
        private bool scopeCreated;
        private bool contextCreated;

        /// <summary>
        /// Holds response text only for the Uri constructor. With a wrapped context the builder is
        /// null and reading this throws.
        /// </summary>
        public string Output
        {
            get { return outputStringBuilder.ToString(); }
        }

        /// <summary>
        /// Initializes a new instance of FakeHttpContext with a faked request.
        /// </summary>
        /// <param name="url">The absolute path of the requested url.</param>
        public FakeHttpContext(Uri url)
        {
            // The host, port and scheme for the worker request come from the Uri, so a relative
            // Uri is rejected.
            if (!url.IsAbsoluteUri)
                throw new ArgumentException("The Uri must be absolute.", "url");

            // Refuses to replace a live context, which Dispose would otherwise set to null.
            if (HttpContext.Current != null)
                throw new InvalidOperationException("Another HttpContext.Current is set. Expected to be null.");

            SetUpHttpContext(url);
            scopeHandler = new SelteRoHttpContextScopeContextRequestHandler();
        }

        /// <summary>
        /// Initializes a new instance of FakeHttpContext with a given HttpContext.
        /// </summary>
        /// <param name="context">The current HttpContext.</param>
        public FakeHttpContext(HttpContext context)
        {
            // The context was not created here, so contextCreated stays false and Dispose leaves
            // HttpContext.Current alone.
            httpContext = context;
            BuildHttpRequestAndResponse();
            scopeHandler =  new SelteRoHttpContextScopeContextRequestHandler();
        }

        /// <summary>
        /// Adds a custom HTTP header in the Request object.
        /// </summary>
        /// <param name="name">The key.</param>
        /// <param name="value">The value.</param>
        public void AddHttpHeader(string name, string value)
        {
            // A request faked from a url reads its headers from its own worker request.
            if (workerRequest is WorkerRequest fakeWorkerRequest)
            {
                fakeWorkerRequest.AddHeader(name, value);
                return;
            }

            // Header collections from a real request are usually read-only, so a missing
            // collection is skipped quietly.
            if (httpRequest == null || httpRequest.Headers == null)
                return;

            httpRequest.Headers.Add(name, value);
        }

        public void OpenScope()
        {
            // Opens a scope only when none exists, and records ownership so Dispose ends only the
            // scope it began.
            if (!scopeHandler.HasScope(() => httpContext.Items))
            {
                scopeHandler.BeginScope(() => httpContext.Items);
                scopeCreated = true;
            }
        }

        public IServiceResolver GetScope()
        {
            return scopeHandler.GetScopeProvider();
        }

        /// <summary>
        /// Creates the objects used to simulate an HttpContext.
        /// </summary>
        /// <param name="url">The absolute path in uri format of the request.</param>
        private void SetUpHttpContext(Uri url)
        {
            // Order matters: the writer feeds the worker request, the worker request builds the
            // context, and request, response and session read that context.
            BuildResponseOutput();
            BuildWorkerRequest(url);
            BuildHttpContext();
            BuildHttpRequestAndResponse();
            BuildHttpSession();
        }

        /// <summary>
        /// Initializes the TextWriter to be used as the Response output.
        /// </summary>
        private void BuildResponseOutput()
        {
            outputStringBuilder = new StringBuilder();
            output = new StringWriter(outputStringBuilder);
        }

        /// <summary>
        /// Initializes the worker request given the url and output. 
        /// </summary>
        /// <param name="url">The url of the request.</param>
        private void BuildWorkerRequest(Uri url)
        {
            workerRequest = new WorkerRequest(url, output);
        }

        /// <summary>
        /// Creates an HttpContext using an HttWorkerRequest object.
        /// </summary>
        private void BuildHttpContext()
        {
            httpContext = new HttpContext(workerRequest);
            HttpContext.Current = httpContext;
            contextCreated = true;
        }

        /// <summary>
        /// Creates an HttpRequest over a given uri representing the Url of the request.
        /// Creates an HttpResponse over a given TextWriter.
        /// </summary>
        /// <param name="url">The url of the request.</param>
        private void BuildHttpRequestAndResponse(Uri url)
        {
            string page = Path.GetFileName(url.AbsolutePath);
            httpRequest = new HttpRequest(page, url.GetLeftPart(UriPartial.Path), url.Query);
            httpResponse = new HttpResponse(output);
        }
        /// <summary>
        /// Creates references for the HttpRequest and the HttpResponse of the current HttpContext.
        /// </summary>
        private void BuildHttpRequestAndResponse()
        {
            httpRequest = httpContext.Request;
            httpResponse = httpContext.Response;
        }

        /// <summary>
        /// Injects the session state into the current HttpContext.
        /// </summary>
        private void BuildHttpSession()
        {
            // Session state is required before the container is attached, so code reading Session
            // finds one.
            HttpContext.Current.SetSessionStateBehavior(SessionStateBehavior.Required);

            // In-memory session with a random id, a 20000 minute timeout, cookie mode and no
            // backing store.
            var sessionContainer =
                new HttpSessionStateContainer(
                    Guid.NewGuid().ToString(),
                    new SessionStateItemCollection(),
                    new HttpStaticObjectsCollection(),
                    20000,
                    true,
                    HttpCookieMode.UseCookies,
                    SessionStateMode.Off,
                    false
                );

            SessionStateUtility.AddHttpSessionStateToContext(httpContext, sessionContainer);
        }

        /// <summary>
        /// Closes and removes all valid references to the HttpContext.
        /// </summary>
        public void Dispose()
        {
            // Ends the scope before the context goes away, because the scope lives in
            // httpContext.Items.
            if (scopeCreated)
            {
                scopeHandler.EndScope(() => httpContext.Items);
            }

            if (contextCreated)
            {
                DestroyHttpContext();
            }
        }
        /// <summary>
        /// Nulls the HttpContext reference.
        /// </summary>
        private void DestroyHttpContext()
        {
            HttpContext.Current = null;
        }
    }

    public class WorkerRequest : SimpleWorkerRequest
    {
        private string host;
        private int port;
        private bool isSecure;
        private NameValueCollection headers = new NameValueCollection();

        /// <summary>
        /// A trailing slash is trimmed, so "/a/" becomes "/a".
        /// </summary>
        public WorkerRequest(Uri url, TextWriter output)
            : base(url.AbsolutePath.TrimEnd('/'), url.Query.TrimStart('?'), output)
        {
            host = url.Host;
            port = url.Port;
            // Only the exact lowercase "https" scheme counts as secure.
            isSecure = (url.Scheme == "https");
        }

        public void AddHeader(string name, string value)
        {
            headers.Add(name, value);
        }

        public override string GetKnownRequestHeader(int index)
        {
            return headers[GetKnownRequestHeaderName(index)] ?? base.GetKnownRequestHeader(index);
        }

        public override string GetUnknownRequestHeader(string name)
        {
            return headers[name];
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            return headers.AllKeys.Where(key => GetKnownRequestHeaderIndex(key) < 0).Select(key => new[] { key, headers[key] }).ToArray();
        }

        public override bool IsSecure()
        {
            return isSecure;
        }

        public override string GetLocalAddress()
        {
            return host;
        }

        public override int GetLocalPort()
        {
            return port;
        }
    }

    public static class FakeHttpContextExtensions
    {
        /// <summary>
        /// Adds a special header value for indicating that the current request is ajax.
        /// </summary>
        /// <param name="context">Extended item.</param>
        public static void AddAjaxRequestHeader(this IFakeHttpContext context)
        {
            // This header is the usual marker that a request was sent by XMLHttpRequest.
            context.AddHttpHeader("X-Requested-With", "XMLHttpRequest");
        }
    }
}
