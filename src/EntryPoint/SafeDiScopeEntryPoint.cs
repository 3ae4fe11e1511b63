/*
 * Opens a dependency-injection scope tied to an HttpContext for a portal, chosen either by portal
 * id or by URL. The private constructor resolves four services from the root container; each
 * public constructor then works out a URL, and Initialize either builds a fake context for it or
 * loads the existing HttpContext.Current, and opens a scope. Depending on the overload,
 * PortalSettings and a UserInfo are then stored in HttpContext.Current.Items. ScopeProvider
 * exposes that scope's resolver, and Dispose releases the fake context once.
 */
#region References

using System;
using SelteRo.Common2.IoC;
using SelteRo.Common2.Model.Asp;
using SelteRo.Common2.Services.Asp;
using SelteRo.Common2.Services.Dnn;
using DotNetNuke.Abstractions.Portals;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using System.Linq;
using System.Web;

#endregion

namespace SelteRo.Common2.EntryPoint
{
    public class SafeDiScopeEntryPoint : IDisposable
    {
        /// <summary>
        /// fakeContext is assigned in Initialize, which every public constructor reaches through
        /// its chain.
        /// </summary>
        public IServiceResolver ScopeProvider => fakeContext.GetScope();
        private IFakeHttpContext fakeContext;
        /// <summary>
        /// Lets Dispose run more than once, for example by a constructor before it throws and then
        /// by a caller.
        /// </summary>
        private bool disposed;

        private readonly IPortalAliasServiceWrapper portalAliasService;
        private readonly IPortalService portalService;
        private readonly IGlobalsService globalsService;
        private readonly IFakeHttpContextFactory contextFactory;

        #region Constructor

        private SafeDiScopeEntryPoint()
        {
            // These come from the root provider because this object's own scope does not exist
            // until Initialize runs.
            portalAliasService = GlobalContainer.RootProvider.Resolve<IPortalAliasServiceWrapper>(false);
            portalService = GlobalContainer.RootProvider.Resolve<IPortalService>(false);
            globalsService = GlobalContainer.RootProvider.Resolve<IGlobalsService>(false);
            contextFactory = GlobalContainer.RootProvider.Resolve<IFakeHttpContextFactory>(false);
        }

        public SafeDiScopeEntryPoint(int portalId) : this(portalId, false)
        {
        }

        public SafeDiScopeEntryPoint(int portalId, bool withPortalSettings) : this()
        {
            // Fake the current HttpContext
            var alias = GetUrlFromPortalAlias(GetPortalAlias(portalId));

            Initialize(alias);

            // PortalSettings already in the context are kept when they belong to this portal.
            // Settings for another portal end the scope just opened and make it throw.
            if (withPortalSettings)
            {
                // The value is null both when the key is absent and when the stored item is not a
                // PortalSettings.
                var existingSettings = (HttpContext.Current.Items.Contains("PortalSettings")
                    ? HttpContext.Current.Items["PortalSettings"]
                    : null) as PortalSettings;

                if (existingSettings == null)
                {
                    HttpContext.Current.Items["PortalSettings"] = portalService.GetPortalSettingsWithPrimaryAlias(portalId);
                }
                else if (existingSettings.PortalId != portalId)
                {
                    // Without this call the scope opened by Initialize would stay open, because
                    // the caller never receives the object and so cannot dispose it.
                    Dispose();
                    throw new Exception("An existing PortalSettings item was found in the context and the portalId did not match with the one provided.");
                }
            }
        }

        public SafeDiScopeEntryPoint(int portalId, UserInfo currentUser) : this(portalId, true)
        {
            // This overload chains with withPortalSettings true, so settings are handled before
            // the user is stored.
            SetCurrentUser(currentUser);
        }

        public SafeDiScopeEntryPoint(Uri url) : this(url,false)
        {

        }

        public SafeDiScopeEntryPoint(Uri url, bool withPortalSettings) : this()
        {
            Initialize(url);

            if (withPortalSettings)
            {
                var existingSettings = (HttpContext.Current.Items.Contains("PortalSettings")
                    ? HttpContext.Current.Items["PortalSettings"]
                    : null) as PortalSettings;

                // We mock also the portal settings
                var alias = GetPortalAlias(url);
                // If no alias matches the URL, PortalSettings are neither added nor checked.
                if (alias != null)
                {
                    if (existingSettings == null)
                    {
                        // Here the settings are built from the matched alias, while the portal-id
                        // overloads ask portalService for them.
                        HttpContext.Current.Items["PortalSettings"] = new PortalSettings(-1, alias as PortalAliasInfo);
                    }
                    else if (existingSettings.PortalId != alias.PortalId)
                    {
                        Dispose();
                        throw new Exception("An existing PortalSettings item was found in the context and the portalId did not match with the one provided.");
                    }
                }
            }
        }

        private Uri GetUrlFromPortalAlias(IPortalAliasInfo alias)
        {
            var httpAlias = alias?.HttpAlias ?? "127.0.0.1";

            return new Uri(TryAddHttp(httpAlias));
        }

        private string TryAddHttp(string url)
        {
            try
            {
                return globalsService.AddHttp(url);
            }
            catch
            {
                return url.Contains("://") ? url : "http://" + url;
            }
        }

        private IPortalAliasInfo GetPortalAlias(int portalId)
        {
            if (portalId <= -1)
                return null;  //This will happen while install Wizard is running (no aliases in the system at that time)

            return portalAliasService.GetPortalAliasesByPortalId(portalId).FirstOrDefault(a => a.IsPrimary);
        }

        private IPortalAliasInfo GetPortalAlias(Uri url)
        {
            // url.Host = localhost => The real query we should send to the DB should be "localhost"
            // url.Authority = localhost => The real query we should send to the DB should be "localhost:3000"


            var hostAndPath = url.GetComponents(UriComponents.Host | UriComponents.Port | UriComponents.Path, UriFormat.Unescaped);

            // hostAndPath = localhost:3000

            // Order descending to get all possible alias starting with the caracters we need to compare
            // For example "localhost/dev" and we need to compare it with start with "localhost/dev" and "localhost"
            return portalAliasService.GetPortalAliases().Values
                .OrderByDescending(a => a.HttpAlias.Length)
                .FirstOrDefault(a => hostAndPath.StartsWith(a.HttpAlias, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region Methods

        void Initialize(Uri url)
        {
            // With no live request a context is created from the URL; otherwise the current one is
            // wrapped. In both cases the scope is opened on it.
            if (HttpContext.Current == null)
            {
                this.fakeContext = contextFactory.Create(url);
            }
            else
            {
                this.fakeContext = contextFactory.Load(HttpContext.Current);
            }

            this.fakeContext.OpenScope();
        }

        public void SetCurrentUser(UserInfo currentUser)
        {
            // A null user or a UserID of zero or less removes any stored UserInfo instead of
            // storing it.
            if (currentUser?.UserID > 0)
            {
                HttpContext.Current.Items["UserInfo"] = currentUser;
            }
            else
            {
                HttpContext.Current.Items.Remove("UserInfo");
            }
        }

        #endregion

        public void Dispose()
        {
            if (disposed)
                return;

            disposed = true;

            // The fake context owns the opened scope, so disposing it ends ScopeProvider's
            // usefulness.
            this.fakeContext.Dispose();
        }
    }
}
