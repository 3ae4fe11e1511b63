/*
 * Provides Items and a request adapter from an HttpContextBase, with no response or session
 * access. Both properties throw once the service is disposed. The request adapter is built on its
 * first read and then reused.
 */
using System;
using System.Collections;
using System.Web;

namespace SelteRo.Common2.Services.Asp
{
	public class WebApiHttpContextService : DisposableService, IHttpContextBaseService
	{
		private readonly HttpContextBase httpContextBase;
		private readonly Lazy<IHttpContextRequest> request;

		public WebApiHttpContextService(HttpContextBase httpContextBase)
		{
			this.httpContextBase = httpContextBase ?? throw new ArgumentNullException(nameof(httpContextBase));
			request = new Lazy<IHttpContextRequest>(() => new WebApiHttpContextRequest(httpContextBase.Request));
		}

		public IDictionary Items
		{
			get
			{
				ThrowIfDisposed();

				return httpContextBase.Items;
			}
		}

		public IHttpContextRequest Request
		{
			get
			{
				ThrowIfDisposed();

				return request.Value;
			}
		}
	}
}
