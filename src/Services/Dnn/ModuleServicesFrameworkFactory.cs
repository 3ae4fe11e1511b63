/*
 * Creates one ModuleServicesFramework per requested module name, each sharing the factory's portal
 * service and loader. Null services fail when the factory is constructed; a null name fails on
 * Create.
 */
using System;

namespace SelteRo.Common2.Services.Dnn
{
    public class ModuleServicesFrameworkFactory : IModuleServicesFrameworkFactory
    {
        private readonly IPortalService portalService;
        private readonly IServicesFrameworkLoader svcLoader;

        public ModuleServicesFrameworkFactory(IPortalService portalService, IServicesFrameworkLoader svcLoader)
        {
            this.portalService = portalService ?? throw new ArgumentNullException(nameof(portalService));
            this.svcLoader = svcLoader ?? throw new ArgumentNullException(nameof(svcLoader));
        }

        public IModuleServicesFramework Create(string moduleName)
        {
            return new ModuleServicesFramework(portalService, svcLoader, moduleName);
        }
    }
}
