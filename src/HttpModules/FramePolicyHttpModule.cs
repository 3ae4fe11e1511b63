/*
 * At the end of each request, except static-file and install requests, asks a frame policy
 * provider built for that request to set the policy for embedding.
 */
using SelteRo.Common2.Services.Asp;
using System;
using System.Web;

namespace SelteRo.Common2.HttpModules
{
  public class FramePolicyHttpModule : IHttpModule
  {
    private IHttpFramePolicyProviderFactory framePolicyProviderFactory { get; set; }

    private IHttpModuleHelperFactory httpModuleHelperFactory { get; set; }

    public void Init(HttpApplication context)
    {
      // Both factories are resolved once per module instance from the root provider, so Init must
      // run before EndRequest fires.
      httpModuleHelperFactory = IoC.GlobalContainer.RootProvider.Resolve<IHttpModuleHelperFactory>(false);
      framePolicyProviderFactory = IoC.GlobalContainer.RootProvider.Resolve<IHttpFramePolicyProviderFactory>(false);
      context.EndRequest += EndRequest;
    }

    private void EndRequest(object sender, EventArgs e)
    {
      var httpContext = ((HttpApplication)sender).Context;
      var httpModuleHelper = httpModuleHelperFactory.Create(httpContext);
      if (httpModuleHelper.IsStaticFileOrInstallRequest())
        return;

      var framePolicyProvider = framePolicyProviderFactory.Create(httpContext);
      framePolicyProvider.SetPolicyForEmbed();
    }

    public void Dispose()
    {
    }
  }
}
