/*
 * Holds shared ClientResourceProvider instances, one per named output location. Callers pass these
 * objects, and ClientResourceService reads their Name when forwarding to DNN.
 */
namespace SelteRo.Common2.Services.Dnn
{
    public static class ClientResourceDefaultProviders
    {
        /// <summary>
        /// Overloads in ClientResourceService that take no provider fall back to DnnBodyProvider.
        /// </summary>
        public static ClientResourceProvider DnnBodyProvider = new ClientResourceProvider("DnnBodyProvider");
        public static ClientResourceProvider DnnPageHeaderProvider = new ClientResourceProvider("DnnPageHeaderProvider");
        public static ClientResourceProvider DnnFormBottomProvider = new ClientResourceProvider("DnnFormBottomProvider");
        public static ClientResourceProvider PageHeaderProvider = new ClientResourceProvider("PageHeaderProvider");
        public static ClientResourceProvider LazyLoadProvider = new ClientResourceProvider("LazyLoadProvider");
        public static ClientResourceProvider LoaderControlProvider = new ClientResourceProvider("LoaderControlProvider");
    }
}
