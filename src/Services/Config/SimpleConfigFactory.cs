/*
 * Builds JsonConfigService instances from dependencies supplied once to the factory. With the
 * appInfo constructor, each service also searches the app's config folder and uses the app's
 * master cache key. With the other constructor appInfo stays null. Services then read only the
 * common folder under the globals service path and key their cache on the DNN master key.
 */
using SelteRo.Common;
using SelteRo.Common.Conditions;
using SelteRo.Common2.Model.Contracts;
using SelteRo.Common2.Services.Caching;
using SelteRo.Common2.Services.Dnn;
using SelteRo.Common2.Services.IO;
using SelteRo.Common2.Services.Logging;
using System;

namespace SelteRo.Common2.Services.Config
{
    /// <summary>
    /// This is a factory class for creating a ISimpleConfigService using the standard approach via the IAppInfo definition
    /// </summary>
    public class SimpleConfigFactory : ISimpleConfigFactory
    {
        private readonly IAppInfo appInfo;
        private readonly IGlobalsService globalsService;
        private readonly ILogger logger;
        private readonly ICacheService cacheService;
        private readonly IOService ioService;
        private readonly IConfigConditionsFactory conditionsFactory;

        /// <summary>
        /// This constructor requires IAppInfo.
        /// </summary>
        public SimpleConfigFactory(IAppInfo appInfo, ICacheService cacheService, IOService ioService, IConfigConditionsFactory conditionsFactory,
            IGlobalsService globalsService,
            ILogger logger) : this(cacheService, ioService, conditionsFactory, globalsService, logger)
        {
            this.appInfo = appInfo ?? throw new ArgumentNullException(nameof(appInfo));
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public SimpleConfigFactory(ICacheService cacheService, IOService ioService, IConfigConditionsFactory conditionsFactory,
            IGlobalsService globalsService,
            ILogger logger)
        {
            // The appInfo constructor chains to this one, so a null dependency is rejected here
            // before appInfo is checked.
            this.cacheService = cacheService ?? throw new ArgumentNullException(nameof(cacheService));
            this.ioService = ioService ?? throw new ArgumentNullException(nameof(ioService));
            this.conditionsFactory = conditionsFactory ?? throw new ArgumentNullException(nameof(conditionsFactory));
            this.globalsService = globalsService ?? throw new ArgumentNullException(nameof(globalsService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public ISimpleConfigService<TDef> Create<TDef>() where TDef : IConfigDefinition
        {
            // Each call returns a new service, but services for the same TDef from one factory
            // share a cache key and so see the same cached definitions.
            return new JsonConfigService<TDef>(appInfo, this.cacheService, this.ioService, this.conditionsFactory, this.globalsService, this.logger);
        }

        public ISimpleConfigService<TDef> Create<TDef>(string[] searchForExtensions) where TDef : IConfigDefinition
        {
            // Null extensions fall back to ".json", the same as the other overload.
            return new JsonConfigService<TDef>(appInfo, this.cacheService, this.ioService, this.conditionsFactory, this.globalsService, this.logger, searchForExtensions);
        }
    }
}
