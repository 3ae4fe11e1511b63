/*
 * Implements IHttpContextRequest over the abstract HttpRequestBase, for code that holds an
 * HttpContextBase rather than an HttpContext. Each property forwards to the wrapped request on
 * every read, so nothing is copied or cached here.
 */
using System;
using System.Collections.Specialized;
using System.Web;

namespace SelteRo.Common2.Services.Asp
{
	public class WebApiHttpContextRequest : IHttpContextRequest
	{
		private readonly HttpRequestBase requestBase;

		public WebApiHttpContextRequest(HttpRequestBase requestBase)
		{
			// Null is rejected up front so the forwarding properties need no checks.
			this.requestBase = requestBase ?? throw new ArgumentNullException(nameof(requestBase));
		}

		public NameValueCollection Headers
		{
			get { return requestBase.Headers; }
		}

		public NameValueCollection Params
		{
			get { return requestBase.Params; }
		}

		public NameValueCollection Form
		{
			get { return requestBase.Form; }
		}

		public NameValueCollection QueryString
		{
			get { return requestBase.QueryString; }
		}

		public HttpCookieCollection Cookies
		{
			get { return requestBase.Cookies; }
		}

		public string HttpMethod
		{
			get { return requestBase.HttpMethod; }
		}

		public Uri Url
		{
			get { return requestBase.Url; }
		}

		public string RawUrl
		{
			get { return requestBase.RawUrl; }
		}

		public string AppRelativeCurrentExecutionFilePath
		{
			get { return requestBase.AppRelativeCurrentExecutionFilePath; }
		}

		public bool IsSecureConnection
		{
			get { return requestBase.IsSecureConnection; }
		}
	}
}
