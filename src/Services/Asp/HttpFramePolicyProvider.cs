/*
 * Relaxes the X-Frame-Options header for a response marked for embedding, so that the referring
 * site may frame it. A caller first calls MarkRequestForEmbed, which stores a flag in the
 * per-request Items. SetPolicyForEmbed later reads that flag and the Referer header, leaves
 * same-site referrers (hosts found among the portal aliases) alone, and writes ALLOW-FROM for the
 * referrer's origin. The flag is cleared only once a header has been written, so early returns
 * leave it in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using SelteRo.Common2.Services.Dnn;
using PlantAnApp.Lib.Helpers.Types.Extensions;
using SelteRo.Common2.Services.Logging;

namespace SelteRo.Common2.Services.Asp
{
    public class HttpFramePolicyProvider : IHttpFramePolicyProvider
    {
        private readonly ILogger logger;
        private readonly IHttpContextService httpContextService;
        private readonly IPortalAliasServiceWrapper portalAliasService;
        /// <summary>
        /// Key under which the embed flag is stored in the request's Items collection.
        /// </summary>
        private const string httpContextMarker = "SelteRo_Embeding";

        public HttpFramePolicyProvider(IHttpContextService httpContextService, Logging.ILoggerFactory loggerFactory, IPortalAliasServiceWrapper portalAliasService)
        {
            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            this.httpContextService = httpContextService ?? throw new ArgumentNullException(nameof(httpContextService));
            this.portalAliasService = portalAliasService;
            this.logger = loggerFactory.CreateLogger("SelteRo.HttpFramePolicyProvider");
        }

        public void MarkRequestForEmbed()
        {
            httpContextService.Items[httpContextMarker] = true;
            logger.Debug("Request marked for embeded.");
        }

        public void SetPolicyForEmbed()
        {
            // Headers that have already been sent cannot be changed, so the method does nothing
            // and leaves the marker in place.
            if (httpContextService.Response.HeadersWritten)
            {
                return;
            }
            
            var referrer = httpContextService.Request.Headers.Get("Referer");

	        // Requires both the marker from MarkRequestForEmbed and a non-blank Referer, since
	        // without a Referer there is no origin to allow.
	        if (!httpContextService.Items.Contains(httpContextMarker) || referrer.IsNullOrWhitespace())
            {
                return;
            }

            var referrerUri = new Uri(referrer, UriKind.RelativeOrAbsolute);

            // "Referer" header can be "relative" in some unusual cases. Such as proxy servers.
            if (!referrerUri.IsAbsoluteUri)
            {
                // Prefixes the current request's scheme so that the relative referrer can be
                // parsed and its host read.
                referrerUri = new Uri(httpContextService.Request.Url.Scheme + "://" + referrer);
            }

            // Same-site framing is left under the existing header, and the marker stays set.
            if (IsInPortalAlias(referrerUri.Host))
            {
                logger.Debug("Request came from the same site. Leave the default 'SAMEORIGIN' header value in place.");
                return;
            }

            SetXFrameOptionsHeader("ALLOW-FROM " + referrerUri.Scheme + "://" + referrerUri.Host + "/");
            // Clearing the marker makes any repeat call for this request return early.
            httpContextService.Items.Remove(httpContextMarker);
        }

        private bool IsInPortalAlias(string referrerHost)
        {
            // Matches when the part of an alias before the first '/' equals the host, so an alias
            // like "host/child" matches "host", or when the alias starts with the host followed by
            // ':', as an alias with a port does. Both comparisons ignore case.
            return portalAliasService.GetPortalAliases().Values.Any(alias => alias.HttpAlias.Split('/')[0].Equals(referrerHost, StringComparison.OrdinalIgnoreCase) || alias.HttpAlias.StartsWith(referrerHost + ":", StringComparison.OrdinalIgnoreCase));
        }

        private void SetXFrameOptionsHeader(string value, bool overrideExisting = true)
        {
            // When no X-Frame-Options header is present, the value is added directly, whatever
            // overrideExisting says.
            if (!httpContextService.Response.Headers.AllKeys.Contains("X-Frame-Options", StringComparer.OrdinalIgnoreCase))
            {
                SetXFrameOptionsHeaderInternal(value);
                return;
            }

            if (!overrideExisting)
            {
                return;
            }

            // Replacing an existing header can throw. The failure is logged at Info level together
            // with the current value instead of being propagated.
            try
            {
                SetXFrameOptionsHeaderInternal(value);
            }
            catch (Exception ex) 
            {
                var currentValue = httpContextService.Response.Headers.Get("X-Frame-Options");
                logger.Info(() => $"Failed to set X-Frame-Options header to value '{value}'. It is already set with value '{currentValue}'.", ex);
            }
        }

        private void SetXFrameOptionsHeaderInternal(string value)
        {
            httpContextService.Response.Headers.Set("X-Frame-Options", value);
        }
    }
}
