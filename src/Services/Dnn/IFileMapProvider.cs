/*
 * Looks up a ClientDependency composite file map by key, version and compression name.
 */
using ClientDependency.Core.CompositeFiles;

namespace SelteRo.Common2.Services.Dnn
{
    public interface IFileMapProvider
    {
        CompositeFileMap GetCompositeFile(string fileKey, int version, string compression);
    }
}
