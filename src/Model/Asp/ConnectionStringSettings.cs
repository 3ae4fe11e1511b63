/*
 * Holds a named connection string and its provider name as plain settable values.
 */
namespace SelteRo.Common2.Model.Asp
{
    public class ConnectionStringSettings
    {
        public string ConnectionString { get; set; }
        public string ProviderName { get; set; }
        public string Name { get; set; }
    }
}
