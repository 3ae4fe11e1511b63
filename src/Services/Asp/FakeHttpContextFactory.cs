/*
 * Builds fake HTTP contexts, either from a URL alone or by wrapping an existing HttpContext, and
 * returns them as IFakeHttpContext.
 */
using System;
using System.Web;

namespace SelteRo.Common2.Services.Asp
{
    public class FakeHttpContextFactory : IFakeHttpContextFactory
    {
        public Model.Asp.IFakeHttpContext Create(Uri url)
        {
            return new Model.Asp.FakeHttpContext(url);
        }

        public Model.Asp.IFakeHttpContext Load(HttpContext context)
        {
            return new Model.Asp.FakeHttpContext(context);
        }
    }
}
