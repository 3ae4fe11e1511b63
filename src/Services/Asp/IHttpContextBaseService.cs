using System;
using System.Collections;

namespace SelteRo.Common2.Services.Asp
{
    /// <summary>
    /// What every http context service gives: the request's items and its request.
    /// </summary>
    public interface IHttpContextBaseService : IDisposable
    {
        IDictionary Items { get; }
        IHttpContextRequest Request { get; }
    }
}
