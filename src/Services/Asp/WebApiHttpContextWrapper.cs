/*
 * Presents an IHttpContextBaseService as a full IHttpContextService by forwarding Items and
 * Request to it. Response and Session throw NotSupportedException, and HasSessionSupport returns
 * false, which callers can test before reading Session.
 */
using System;
using System.Collections;

namespace SelteRo.Common2.Services.Asp
{
	public class WebApiHttpContextWrapper : DisposableService, IHttpContextService
	{
		private readonly IHttpContextBaseService service;

		public WebApiHttpContextWrapper(IHttpContextBaseService service)
		{
			this.service = service;
		}

		public IDictionary Items
		{
			get
			{
				return service.Items;
			}
		}

		public IHttpContextRequest Request
		{
			get { return service.Request; }
		}

		public IHttpContextResponse Response
		{
			get { throw new NotSupportedException(); }
		}

		public IHttpContextSession Session
		{
			get { throw new NotSupportedException(); }
		}

		public bool HasSessionSupport => false;  // False because this is intended for WebAPI
	}
}
