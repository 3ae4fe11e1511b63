/*
 * Adapts a System.Web HttpRequest to IHttpContextRequest, so callers can read cookies, headers,
 * form and query values, the method, URLs and whether the connection is secure. Every property
 * reads straight through to the wrapped request on each access, so it returns the request's
 * current value rather than a copy taken earlier.
 */
using System;
using System.Collections.Specialized;
using System.Web;

namespace SelteRo.Common2.Services.Asp
{
	public class HttpContextRequest : IHttpContextRequest
	{
		private HttpRequest _request;
		public HttpContextRequest(HttpRequest request)
		{
			// Rejecting null here lets every property dereference the request without a check.
			_request = request ?? throw new ArgumentNullException(nameof(request));
		}

		public HttpCookieCollection Cookies
		{
			get { return _request.Cookies; }
		}

		public NameValueCollection Headers
		{
			get { return _request.Headers; }
		}

		public NameValueCollection Params
		{
			get { return _request.Params; }
		}

        public NameValueCollection Form
        {
            get { return _request.Form; }
        }

        public NameValueCollection QueryString
        {
            get { return _request.QueryString; }
        }

		public string HttpMethod
		{
			get { return _request.HttpMethod; }
		}

		public Uri Url
		{
			get { return _request.Url; }
		}

		public string RawUrl
		{
			get { return _request.RawUrl; }
		}

		public string AppRelativeCurrentExecutionFilePath
		{
			get { return _request.AppRelativeCurrentExecutionFilePath; }
		}

		public bool IsSecureConnection
		{
			get { return _request.IsSecureConnection; }
		}
	}
}
