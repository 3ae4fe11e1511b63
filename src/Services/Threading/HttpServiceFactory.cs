/*
 * Creates IHttpService instances from a bare timeout, from explicit options, or from a name whose
 * options are looked up through the service resolver. Services built by name are cached in this
 * factory, so later requests for the same name return the same instance.
 */
using SelteRo.Common2.IoC;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;

namespace SelteRo.Common2.Services.Threading
{
    public class HttpServiceFactory : IHttpServiceFactory
    {
        private readonly IServiceResolver serviceResolver;
        /// <summary>
        /// Holds services by instance name; only Create(string) fills it, and entries stay for the
        /// factory's lifetime.
        /// </summary>
        private readonly Dictionary<string, IHttpService> namedInstances;

        public HttpServiceFactory(IServiceResolver serviceResolver)
        {
            this.serviceResolver = serviceResolver;
            this.namedInstances = new Dictionary<string, IHttpService>();
        }

        public IHttpService Create(TimeSpan requestTimeout)
        {
            return new HttpService(null, null, true, requestTimeout, null);
        }

        public IHttpService Create(string namedInstance)
        {
            if (string.IsNullOrEmpty(namedInstance))
                throw new ArgumentException("Named instance cannot be null or empty.");

            IHttpService service;
            if (namedInstances.TryGetValue(namedInstance, out service))
                return service;

            // On a cache miss, HttpServiceOptions are resolved using the name as the key, and a
            // null result throws below.
            HttpServiceOptions options = serviceResolver.Resolve<HttpServiceOptions, string>(namedInstance, false);

            if (options == null)
                throw new InvalidOperationException($"No HttpServiceOptions found for named instance '{namedInstance}'.");

            IHttpService newService = Create(options);

            namedInstances[namedInstance] = newService;

            return newService;
        }

        public IHttpService Create(HttpServiceOptions options)
        {
            return new HttpService(null, options.Handler, true, options.Timeout, null);
        }
    }
}
