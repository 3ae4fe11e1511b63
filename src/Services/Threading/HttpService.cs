/*
 * Keeps one HttpClient from construction to Dispose, optionally over a given handler with a
 * timeout and base address, and blocks on its async GET and body reads; Dispose also releases a
 * passed handler when disposeHandler is true.
 */
using System;
using System.Net.Http;
using SelteRo.Common2.Services.Logging;

namespace SelteRo.Common2.Services.Threading
{
    /// <summary>
    /// Holds one HttpClient for its whole life, over the given handler (or a default one) and with
    /// the given timeout (or the client's default).
    /// </summary>
    public class HttpService : IHttpService, IDisposable
    {
        private readonly ILogger logger;
        private readonly HttpClient client;

        public HttpService(ILogger logger = null, HttpClientHandler handler = null, bool disposeHandler = true, TimeSpan? timeout = null, Uri baseAddress = null)
        {
            this.logger = logger;
            // disposeHandler matters only for a passed handler; the default client owns its own.
            client = handler == null ? new HttpClient() : new HttpClient(handler, disposeHandler);
            if (timeout.HasValue)
            {
                client.Timeout = timeout.Value;
            }

            if (baseAddress != null)
            {
                // A relative url given to Get resolves against this address.
                client.BaseAddress = baseAddress;
            }
        }

        public HttpResponseMessage Get(string url)
        {
            logger?.Debug(() => $"[HttpService] GET {url}");
            // Blocks until the response arrives; ConfigureAwait(false) keeps the continuation off
            // the caller's context.
            return client.GetAsync(url).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public string ReadAsString(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
