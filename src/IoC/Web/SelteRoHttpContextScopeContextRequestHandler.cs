using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using SelteRo.Common.InitCommonDlls;
using DotNetNuke.Abstractions;
using DotNetNuke.Common;
using SelteRo.Common;
using SelteRo.Common2.Services.Asp;
using SelteRo.Common2.IoC.DnnDi;
using SelteRo.DryIoc.Web;
using Microsoft.Extensions.DependencyInjection;

namespace SelteRo.Common2.IoC.Web
{
	/// <summary>
	/// Integration within Dnn of DryIoc as IoC, with support for HttpModules resolved through DI.
	/// </summary>
	public class SelteRoHttpContextScopeContextRequestHandler : HttpContextScopeContextRequestHandler
	{
		/// <summary>
		/// The module list is built on first use, so no container is forked unless Init or Dispose
		/// actually reaches it.
		/// </summary>
		private readonly Lazy<IEnumerable<IHttpModule>> _modules = new Lazy<IEnumerable<IHttpModule>>(RetrieveModules);
		private readonly Lazy<IHttpModuleHelperFactory> _httpModuleHelperFactory = new Lazy<IHttpModuleHelperFactory>(
			() => GlobalContainer.RootProvider.Resolve<IHttpModuleHelperFactory>());

		private readonly InitApp commonInitApp = new InitApp();

		private IHttpModuleHelperFactory httpModuleHelperFactory => _httpModuleHelperFactory.Value;
		
		/// <summary>
		/// Uses ResolveMany with false, so the modules are resolved once here rather than on each
		/// enumeration; Init and Dispose then see the same instances.
		/// </summary>
		private static IEnumerable<IHttpModule> RetrieveModules()
		{
			// Build a separate container from which the http modules are resolved
			var loaderContainer = GlobalContainer.ForkContainer("dryiochttpmoduleloader", false, false);
			GlobalContainer.PopulateContainer(loaderContainer, "dryiochttpmoduleloader");
			var loaderResolver = loaderContainer.Build();
			return loaderResolver.ResolveMany<IHttpModule>(false);
		}

		/// <summary>
		/// Skipped during installs and upgrades, so neither the base handler nor any module is
		/// hooked in then.
		/// </summary>
		public override void Init(HttpApplication context)
		{
			// Only hook in once the site is fully installed, not during installs or upgrades
			if (Globals.Status != Globals.UpgradeStatus.None)
				return;

			base.Init(context);

			// The outer catch covers failures while building the module list; the inner one lets
			// one failing module be logged without stopping the rest.
			try
			{
				foreach (var module in _modules.Value)
				{
					try
					{
						module.Init(context);
					}
					catch (Exception e)
					{
						GlobalContainer.GlobalLogger?.Error(
							$"DI ModuleLoader: HttpModule {module.GetType().FullName} failed its initialization.", e);
					}
				}
			}
			catch (Exception e)
			{
				GlobalContainer.GlobalLogger?.Error(
					"DI ModuleLoader failed to initialize HttpModules.", e);
			}
		}

		public override void OnBeginRequest(object sender, EventArgs eventArgs)
		{
			// Nothing to do if the site is not fully installed
			if (Globals.Status != Globals.UpgradeStatus.None)
				return;

			// Let the common init redirect the request if needed
			if (commonInitApp.CheckForRedirect(sender, eventArgs))
				return;

			// The sender is the HttpApplication raising the event, so this cast relies on the
			// handler being wired to application events.
			var app = ((HttpApplication)sender);
			var context = app.Context;
			
			// Static files and install requests return before the base handler runs, so they get
			// no scope of their own.
			if (httpModuleHelperFactory.Create(context).IsStaticFileOrInstallRequest())
				return;
			
			// Handle all common http handling stuff
			base.OnBeginRequest(sender, eventArgs);

			// Attach Dnn Scope again, so its available through DI as scoped object
			EnsureDnnDiScope();
		}

		/// <summary>
		/// True only when the base handler already stored a scope in the given items dictionary.
		/// </summary>
		internal bool HasScope(Func<IDictionary> contextItemsFunc) => base.GetScope(contextItemsFunc) != null;
		/// <summary>
		/// For code that needs a scope outside the normal begin request path; the Dnn scope must be
		/// attached after the context scope exists.
		/// </summary>
		public void BeginScope(Func<IDictionary> contextItemsFunc)
		{
			SetupScopeContext(contextItemsFunc);
			// Attach Dnn Scope again, so its available through DI as scoped object
			EnsureDnnDiScope();
		}

		internal IServiceResolver GetScopeProvider()
		{
			return GlobalContainer.RootProvider;
		}

		/// <summary>
		/// This can be called many situations, including while error perists then app will be restarting. It must be safeguarded against throwing exceptions here!
		/// </summary>
		/// <param name="contextItemsFunc"></param>
		public void EndScope(Func<IDictionary> contextItemsFunc)
		{
			TeardownScopeContext(contextItemsFunc);
		}

		/// <summary>
		/// The base handler is disposed first; any error while disposing modules is swallowed so
		/// disposal never throws.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();

			// Dispose of all http Modules
			try
			{
				// Reading the value here builds the module list if Init never did.
				foreach (var module in _modules.Value)
					module.Dispose();
			}
			catch
			{
				// ignored
			}
		}
		
		/// <summary>
		/// Throws when the root provider is not an ExternalRootContainerAdapter; called after the
		/// base setup so the scope lands in the current request.
		/// </summary>
		private void EnsureDnnDiScope()
        {
			// This is just to validate types
			if (!(GlobalContainer.RootProvider is ExternalRootContainerAdapter serviceProvider))
				throw new Exception("RootContainer was not properly configured. It is not of required type ExternalRootContainerAdapter.");

			serviceProvider.GetOrCreateScope(); // Ensure that the scope is available
        }
	}
}
