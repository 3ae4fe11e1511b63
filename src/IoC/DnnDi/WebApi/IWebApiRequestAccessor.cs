using System.Net.Http;

namespace SelteRo.Common2.IoC.DnnDi.WebApi
{
    /// <summary>
    /// The Web API request of the current scope.
    /// </summary>
    public interface IWebApiRequestAccessor
    {
        HttpRequestMessage GetRequest();
        bool HasRequest();
    }
}
