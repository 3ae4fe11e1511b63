/*
 * Exposes an HttpSessionState through IHttpContextSession, reading, writing and removing values by
 * name directly on the wrapped session.
 */
using System.Web.SessionState;

namespace SelteRo.Common2.Services.Asp
{
	class HttpContextSession : IHttpContextSession
	{
		private readonly HttpSessionState sessionState;

		public HttpContextSession(HttpSessionState sessionState)
		{
			this.sessionState = sessionState;
		}

		public object this[string name]
		{
			get
			{
				return sessionState[name];
			}

			set
			{
				sessionState[name] = value;
			}
		}

		public void Remove(string name)
		{
			sessionState.Remove(name);
		}
	}
}
