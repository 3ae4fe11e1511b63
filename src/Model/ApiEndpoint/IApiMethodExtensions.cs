using System;
using DotNetNuke.Web.Api;

namespace SelteRo.Common2.Model.ApiEndpoint
{
    public static class IApiMethodExtensions
    {
        /// <summary>
        /// Gets the global Id of the api method.
        /// </summary>
        [Obsolete("Marked and not in use in 1.25.")]
        public static Guid GetGlobalId(this IApiMethod method)
        {
            return method.GlobalId;
        }

        /// <summary>
        /// Gets the Id of the owning Namespace.
        /// </summary>
        [Obsolete("Marked and not in use in 1.25.")]
        public static int GetNamespaceId(this IApiMethod method)
        {
            return method.NamespaceId;
        }

        /// <summary>
        /// With version 1.23 and later, it gets the relative url path that will be called for the api method.
        /// </summary>
        /// <exception cref="NotSupportedException">Thrown if the extension is not found.</exception>
        public static string GetUrlPath(this IApiMethod method)
        {
            // UrlPath exists only on the extended interface; an older implementation throws
            // instead of returning null.
            var extended = method as IApiMethodEx;

            if (extended == null)
                throw new NotSupportedException("Please update the APIs plugin.");

            return extended.UrlPath;
        }
    }
}
