/*
 * Adapts the ClientDependency library's global settings and its default providers to the program's
 * own interfaces, so callers depend on thin wrappers rather than on the library's types. The
 * service reads the settings singleton on every access, and each wrapper forwards its members
 * straight to the library provider it was built around.
 */
using ClientDependency.Core.CompositeFiles;
using ClientDependency.Core.CompositeFiles.Providers;
using ClientDependency.Core.Config;

namespace SelteRo.Common2.Services.Dnn
{
    public class ClientDependencyService : IClientDependencyService
    {

        public ClientDependencyService()
        {
        }

        public string CompositeFileHandlerPath
        {
            // Reads and writes the process-wide settings instance, so a set here changes the
            // handler path for every user of the library.
            get => ClientDependencySettings.Instance.CompositeFileHandlerPath;
            set => ClientDependencySettings.Instance.CompositeFileHandlerPath = value;
        }

        /// <summary>
        /// Each read builds a new wrapper around whatever provider the settings name as default at
        /// that moment.
        /// </summary>
        public ICompositeFileProcessingProvider DefaultCompositeFileProcessingProvider => new CompositeFileProcessingProvider(ClientDependencySettings.Instance.DefaultCompositeFileProcessingProvider);
        public IFileMapProvider DefaultFileMapProvider => new FileMapProvider(ClientDependencySettings.Instance.DefaultFileMapProvider);
    }

    public class CompositeFileProcessingProvider : ICompositeFileProcessingProvider
    {
        private readonly BaseCompositeFileProcessingProvider provider;

        public CompositeFileProcessingProvider(BaseCompositeFileProcessingProvider provider)
        {
            this.provider = provider;
        }

        public string PathBasedUrlFormat => provider.PathBasedUrlFormat;
    }

    public class FileMapProvider : IFileMapProvider
    {
        private readonly BaseFileMapProvider provider;

        public FileMapProvider(BaseFileMapProvider provider)
        {
            this.provider = provider;
        }

        public CompositeFileMap GetCompositeFile(string fileKey, int version, string compression)
        {
            return provider.GetCompositeFile(fileKey, version, compression);
        }
    }
}
