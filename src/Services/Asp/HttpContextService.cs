/*
 * Wraps one HttpContext and hands out request, response and session adapters built from it, each
 * created on first use and then reused. Every accessor checks for disposal first, so after Dispose
 * nothing in the context can be reached through this service.
 */
using System;
using System.Collections;
using System.Web;

namespace SelteRo.Common2.Services.Asp
{
	public class HttpContextService : DisposableService, IHttpContextService
	{
		private readonly HttpContext context;
		private readonly Lazy<IHttpContextResponse> response;
		private readonly Lazy<IHttpContextRequest> request;
	    private readonly Lazy<IHttpContextSession> session;

	    public HttpContextService(HttpContext context)
		{
			this.context = context ?? throw new ArgumentNullException(nameof(context));
			// The lambdas capture the constructor argument, so each adapter is created only when
			// its property is first read, and the same instance is returned after that.
			response = new Lazy<IHttpContextResponse>(() => new HttpContextResponse(context.Response));
			request = new Lazy<IHttpContextRequest>(() => new HttpContextRequest(context.Request));
		    session = new Lazy<IHttpContextSession>(() => new HttpContextSession(context.Session));
	    }

		public IDictionary Items
		{
			get
			{
				ThrowIfDisposed();

				return context.Items;
			}
		}

		public IHttpContextResponse Response
		{
			get
			{
				ThrowIfDisposed();

				return response.Value;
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

		public IHttpContextSession Session
		{
			get
			{
				ThrowIfDisposed();

				return session.Value;
			}
		}

		public bool HasSessionSupport => true;
	}
}
