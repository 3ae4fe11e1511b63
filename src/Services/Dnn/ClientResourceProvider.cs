/*
 * Holds a provider name that is set once at construction and then read through Name.
 */
using DotNetNuke.Web.Client;
using DotNetNuke.Web.Client.ClientResourceManagement;
using DotNetNuke.Web.Client.Providers;
using ClientDependency.Core;

namespace SelteRo.Common2.Services.Dnn
{
    public class ClientResourceProvider
    {
        public string Name { get; }

        /// <summary>
        /// Leaves Name null; only the internal constructor assigns it.
        /// </summary>
        protected ClientResourceProvider() { }
        internal ClientResourceProvider(string providerName)
        {
            this.Name = providerName;
        }
    }
}
