/*
 * Adapts a System.Web HttpResponse to IHttpContextResponse by forwarding headers, cookies,
 * redirects and the client-connected flag to the wrapped response. The HeadersWritten read sits in
 * its own non-inlined method, so a runtime that lacks that member can be caught and answered with
 * false.
 */
using System;
using System.Collections.Specialized;
using System.Web;

namespace SelteRo.Common2.Services.Asp
{
    public class HttpContextResponse : IHttpContextResponse
	{
		private readonly HttpResponse response;
		public HttpContextResponse(HttpResponse response)
		{
			this.response = response ?? throw new ArgumentNullException(nameof(response));
		}

	    public NameValueCollection Headers
	    {
		    get { return response.Headers; }
	    }

		public bool HeadersWritten
	    {
		    // Mono's System.Web, which serves the example site, lacks HeadersWritten: there it reads as not written.
		    get { try { return Written(response); } catch (MissingMethodException) { return false; } }
	    }

		/// <summary>
		/// NoInlining keeps the HeadersWritten reference inside this method, so a missing member
		/// fails when this method is compiled and called, which happens inside the getter's try.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static bool Written(HttpResponse response) => response.HeadersWritten;

	    public HttpCookieCollection Cookies
	    {
		    get { return response.Cookies; }
	    }

	    public void Redirect(string url, bool endResponse)
	    {
			response?.Redirect(url, endResponse);
	    }

		public void SetCookie(HttpCookie cookie)
	    {
			response?.SetCookie(cookie);
	    }

	    public bool IsClientConnected
	    {
		    get { return response.IsClientConnected; }
	    }
    }
}
