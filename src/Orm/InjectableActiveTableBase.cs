/*
 * Base for active-record style table classes whose persistence goes through an IDbService resolved
 * from the root container. Each instance constructor can also inject the instance's own
 * dependencies, by default from the HTTP-context provider and otherwise from the root provider.
 * Save, Delete and the static query helpers all delegate to the same static DbService. Because a
 * static field in a generic class exists once per closed type, every T gets its own DbService, set
 * by its own run of the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Runtime.Remoting.Messaging;
using SelteRo.Common2.IoC;
using SelteRo.Common.Orm.ActiveTable;
using SelteRo.Common.Orm.ActiveTable.Restrictions;
using SelteRo.Common2.Services.Db;

namespace SelteRo.Common2.Orm
{
    public class InjectableActiveTableBase<T> : ActiveTableBase<T>
    {
        protected static IDbService DbService;
        static InjectableActiveTableBase()
        {
            // Runs once per closed type T, before that type's first use, so each
            // InjectableActiveTableBase<X> resolves its own copy of DbService.
            DbService = GlobalContainer.RootProvider.Resolve<IDbService>(false);
        }

        public InjectableActiveTableBase(): this(true)
        {
        }

        public InjectableActiveTableBase(bool requireScope): this(false, requireScope)
        {
        }

        /// <summary>
        /// With disableResolve true no services are injected. Otherwise requireScope picks the
        /// HTTP-context provider (true, which the parameterless constructor passes) or the root
        /// provider.
        /// </summary>
        public InjectableActiveTableBase(bool disableResolve, bool requireScope)
        {
            if (!disableResolve)
            {
                if (requireScope)
                {
                    GlobalContainer.HttpContextProvider.ResolveAllServices(this);
                }
                else
                {
                    GlobalContainer.RootProvider.ResolveAllServices(this);
                }
            }
        }

        public override void Save()
        {
            DbService.Save<T>(this);
        }
        public override void Delete()
        {
            DbService.Delete<T>(this);
        }
        public static IList<T> GetAllByProperty(string orderBy = null, int? top = null, params IRestriction[] criteria)
        {
            return DbService.GetAllByProperty<T>(orderBy, top, criteria);
        }
        public static T GetOneByProperty(string orderBy = null, params IRestriction[] criteria)
        {
            // Asks for at most one row (top = 1) and returns default(T) when nothing matches.
            return DbService.GetAllByProperty<T>(orderBy, 1, criteria).FirstOrDefault();
        }
        public static void DeleteAllByProperty(params IRestriction[] criteria)
        {
            DbService.DeleteAllByProperty<T>(criteria);
        }
        public static int Count(params IRestriction[] criteria)
        {
            return DbService.Count<T>(criteria);
        }
    }
}
