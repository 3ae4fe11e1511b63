using System.Net.Http;

namespace SelteRo.Common2.Services.Threading
{
    /// <summary>
    /// Outgoing HTTP requests made synchronously.
    /// </summary>
    public interface IHttpService
    {
        HttpResponseMessage Get(string url);
        string ReadAsString(HttpResponseMessage response);
    }
}
