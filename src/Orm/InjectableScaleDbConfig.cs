/*
 * A scale settings table whose loading and saving go through the database service. The constructor
 * takes the service from the root provider, then injects the remaining services from either the
 * HTTP-context scope or the root. The overridden load and save hooks pass this object to that
 * service. Loading calls OnNew when no stored settings come back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRo.Common2.IoC;
using SelteRo.Common2.Services.Db;

namespace SelteRo.Common2.Orm
{
    [Obsolete("This is an anti-pattern. This class is both a model and a service. Use an approach that creates POCO models and uses a service for data persistance.")]
    public class InjectableScaleDbConfig : Common.Orm.ScaleConfig.ScaleDbConfig
    {
        protected IDbService DbService { get; set; }

        /// <summary>
        /// The one-argument form always requires a scope, so it injects from the HTTP-context
        /// provider.
        /// </summary>
        public InjectableScaleDbConfig(string tableName) : this(tableName, true)
        {}


        public InjectableScaleDbConfig(string tableName, bool requireScope) : base(tableName)
        {
            // Always taken from the root provider, whichever provider the injection below uses.
            DbService = GlobalContainer.RootProvider.Resolve<IDbService>(defaultIfUnresolved: false);

            // If the ModuleSettings object is created within a scope, we don't have properties injected yet. 
            // Do it here
            if (requireScope)
            {
                GlobalContainer.HttpContextProvider.ResolveAllServices(this);
            }
            else
            {
                GlobalContainer.RootProvider.ResolveAllServices(this);
            }
        }

        protected override IEnumerable<Common.Orm.ScaleConfig.ISetting> GetFromDb(IDictionary<string, dynamic> sectionData)
        {
            var dbSettings = DbService.GetFromDb(this);

            // An empty result runs OnNew first, and the same empty sequence is still returned to
            // the caller.
            if (!dbSettings.Any())
                OnNew();

            return dbSettings;
        }

        protected override void SaveToDb(IDictionary<string, dynamic> sectionData, IEnumerable<Common.Orm.ScaleConfig.ISetting> settings)
        {
            // Both save overloads ignore sectionData and hand this config and its settings to the
            // service.
            DbService.Save(this, settings);
        }

        protected override void SaveToDb(IDictionary<string, dynamic> sectionData, Common.Orm.ScaleConfig.ISetting setting)
        {
            DbService.Save(this, setting);
        }
    }
}
