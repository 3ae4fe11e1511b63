using System;

namespace SelteRo.Common2.Model.ApiEndpoint
{
    /// <summary>
    /// An API method, as the APIs plugin reports it.
    /// </summary>
    public interface IApiMethod
    {
        Guid GlobalId { get; }
        int NamespaceId { get; }
    }

    /// <summary>
    /// Extra method data of newer APIs plugins (1.23 and later).
    /// </summary>
    public interface IApiMethodEx
    {
        string UrlPath { get; }
    }

    public enum ApiMethodEventType
    {
        Created, Updated, Deleted
    }

    public enum ApiMethodModuleEventType
    {
        Added, Updated, Deleted
    }
}
