using System;
using System.Web;

namespace SelteRo.Common2.Services.Asp
{
    /// <summary>
    /// Gives a (fake) HttpContext for work outside a request: a new one for a URL, or one over a
    /// given context.
    /// </summary>
    public interface IFakeHttpContextFactory
    {
        Model.Asp.IFakeHttpContext Create(Uri url);
        Model.Asp.IFakeHttpContext Load(HttpContext context);
    }
}
