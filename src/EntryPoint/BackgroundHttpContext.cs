/*
 * Builds a detached HttpContext from a live request so that background work can run with
 * HttpContext.Current set and a DI scope open against that context's Items. The constructor copies
 * only the request URL and two items, and sends response output to a private StringWriter.
 * BeginScope installs the context as current and starts a scope if none exists. Disposing the
 * returned object ends the scope it created and clears HttpContext.Current. BeginScope throws if a
 * context is already current, so scopes cannot nest while one is active.
 */
using System;
using System.Collections;
using System.IO;
using System.Web;
using SelteRo.Common2.IoC.Web;
using SelteRo.Common2.Model.Asp;

namespace SelteRo.Common2.EntryPoint
{
  public class BackgroundHttpContext
  {
    private readonly HttpContext _httpContext;

    public BackgroundHttpContext(HttpContext httpContext)
    {
      if (httpContext == null)
        throw new ArgumentNullException("httpContext can't be null.");

      var output = new StringWriter();
      _httpContext = new HttpContext(new WorkerRequest(httpContext.Request.Url, output));

      CopyHttpContextItems(httpContext);
    }

    private void CopyHttpContextItems(HttpContext originalHttpContext)
    {
      // Only these two items are carried over; everything else in the original Items is missing
      // from the background context.
      if (originalHttpContext.Items.Contains("PortalSettings"))
        _httpContext.Items["PortalSettings"] = originalHttpContext.Items["PortalSettings"];
      if (originalHttpContext.Items.Contains("UserInfo"))
        _httpContext.Items["UserInfo"] = originalHttpContext.Items["UserInfo"];
    }

    public IDisposable BeginScope()
    {
      return new BackgroundDiScopeEntryPoint(_httpContext);
    }

    private class BackgroundDiScopeEntryPoint : IDisposable
    {
      private readonly SelteRoHttpContextScopeContextRequestHandler scopeHandler = new SelteRoHttpContextScopeContextRequestHandler();
      private bool scopeCreated;
      private IDictionary Items;

      public BackgroundDiScopeEntryPoint(HttpContext httpContext)
      {
        if (httpContext == null)
          throw new ArgumentNullException("httpContext can't be null.");
        // Refuses to replace an existing context, so BeginScope fails when called inside a request
        // or inside another active scope.
        if (HttpContext.Current != null)
          throw new Exception("HttpContext.Current already exists.");

        HttpContext.Current = httpContext;
        Items = HttpContext.Current.Items;

        if (!scopeHandler.HasScope(() => Items))
        {
          scopeHandler.BeginScope(() => Items);
          scopeCreated = true;
        }
      }

      public void Dispose()
      {
        // A scope that already existed is left for its owner to end, but the current context is
        // cleared either way.
        if (scopeCreated)
        {
          scopeHandler.EndScope(() => Items);
        }
        DestroyHttpContext();
      }

      private void DestroyHttpContext()
      {
        HttpContext.Current = null;
      }
    }
  }
}
