/*
 * Central publish point for application events: callers invoke the Notify methods, which raise the
 * matching .NET events to handlers that registrars attached. Registration is deferred: the first
 * Notify call resolves every IEventRegistrar from the service resolver and lets each subscribe to
 * this instance, after which handlers run synchronously in subscription order. Module updates take
 * a separate path that skips the registrars, sets the module on a DNN event-args object through a
 * compiled expression and hands it to DNN's event manager.
 */
using SelteRo.Common2.Model.Automation;
using SelteRo.Common2.Model.ApiEndpoint;
using SelteRo.Common2.Model.Upgrade;

using PlantAnApp.Connectors.Models;
using SelteRo.Common2.IoC;
using System;

using System.Linq.Expressions;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities;
using DotNetNuke.Framework;

namespace SelteRo.Common2.Services.Events
{
    public class EventService : IEventService, IEventInvoker
    {
        /// <summary>
        /// Runs the registrar pass at most once; with Lazy's default thread-safety mode, concurrent
        /// first callers wait for the single run, and an exception thrown by a registrar is cached
        /// and rethrown on later accesses.
        /// </summary>
        Lazy<EventService> lazyInitialization;

        /// <summary>
        /// Builds and compiles an expression-tree setter equivalent to args.Module = module,
        /// failing early with a clear message if ModuleEventArgs has no Module property.
        /// </summary>
        private static Action<ModuleEventArgs, ModuleInfo> CompileModuleSetter()
        {
            var instanceParam = Expression.Parameter(typeof(ModuleEventArgs));
            var propertyValueParam = Expression.Parameter(typeof(ModuleInfo));

            if (typeof(ModuleEventArgs).GetProperty("Module") == null)
            {
                throw new Exception("Could not find the `Module` property on the ModuleEventArgs type.");
            }

            var assignExp = Expression.Assign(Expression.Property(instanceParam, "Module"), propertyValueParam);
            var lambda = Expression.Lambda<Action<ModuleEventArgs, ModuleInfo>>(assignExp, instanceParam, propertyValueParam);
            return lambda.Compile();
        }

        public EventService(IServiceResolver serviceResolver)
        {
            lazyInitialization = new Lazy<EventService>(() =>
            {
                var registrars = serviceResolver.ResolveMany<IEventRegistrar>(false);
                foreach (var registrar in registrars)
                {
                    registrar.Register(this);
                }
                return this;
            });
        }

        public event EventHandler<ConnectorChangeEventArgs> OnConnectorUpdated;

        public event EventHandler<ConnectorChangeEventArgs> OnConnectorDeleted;

        public event EventHandler<JobEventArgs> OnAutomationJobAdded;

        public event EventHandler<JobEventArgs> OnAutomationJobUpdated;

        public event EventHandler<JobEventArgs> OnAutomationJobDeleted;

        public event EventHandler<ApiMethodEventArgs> OnApiMethodCreated;

        public event EventHandler<ApiMethodEventArgs> OnApiMethodUpdated;

        public event EventHandler<ApiMethodEventArgs> OnApiMethodDeleted;

        public event EventHandler<EventArgs> OnSystemUpgradeStarting;

        public event EventHandler<ModuleUpgradeEventArgs> OnModuleUpgradeCompleted; 

        public void NotifyConnectorUpdated(ConnectorChangeEventArgs args)
        {
            Notify(() => OnConnectorUpdated, args);
        }

        public void NotifyConnectorDeleted(ConnectorChangeEventArgs args)
        {
            Notify(() => OnConnectorDeleted, args);
        }

        public void NotifyAutomationJobAdded(JobEventArgs args)
        {
            Notify(() => OnAutomationJobAdded, args);
        }

        public void NotifyAutomationJobUpdated(JobEventArgs args)
        {
            Notify(() => OnAutomationJobUpdated, args);
        }

        public void NotifyAutomationJobDeleted(JobEventArgs args)
        {
            Notify(() => OnAutomationJobDeleted, args);
        }

        public void NotifyApiMethodCreated(ApiMethodEventArgs args)
        {
            Notify(() => OnApiMethodCreated, args);
        }

        public void NotifyApiMethodUpdated(ApiMethodEventArgs args)
        {
            Notify(() => OnApiMethodUpdated, args);
        }

        public void NotifyApiMethodDeleted(ApiMethodEventArgs args)
        {
            Notify(() => OnApiMethodDeleted, args);
        }

        public void NotifySystemUpgradeStarting(EventArgs args)
        {
            Notify(() => OnSystemUpgradeStarting, args);
        }

        public void NotifyModuleUpgradeCompleted(ModuleUpgradeEventArgs moduleUpgradeEventArgs)
        {
            Notify(() => OnModuleUpgradeCompleted, moduleUpgradeEventArgs);
        }

        /// <summary>
        /// The handler is passed as a delegate that reads the event field, rather than as the
        /// field's value, because subscribers are only attached inside EnsureInitialized; reading
        /// it earlier on the first call would see null and drop the event. A null field after
        /// initialization means no subscribers, and nothing is raised.
        /// </summary>
        private void Notify<T>(Func<EventHandler<T>> eventHandler, T args)
        {
            EnsureInitialized();
            eventHandler()?.Invoke(this, args);
        }

        private void EnsureInitialized()
        {
            _ = lazyInitialization.Value;
        }

        /// <summary>
        /// Static and lazy, so the expression is compiled once per process on the first module
        /// update and shared by every instance.
        /// </summary>
        private static Lazy<Action<ModuleEventArgs, ModuleInfo>> _moduleSetter = new Lazy<Action<ModuleEventArgs, ModuleInfo>>(CompileModuleSetter);

        public void NotifyModuleUpdated(ModuleInfo module, ModuleEventArgs args)
        {
            // Mutates the caller's args, replacing any Module already set on it.
            _moduleSetter.Value(args, module);
            ServiceLocator<IEventManager, EventManager>.Instance.OnModuleUpdated(args);
        }

        public void NotifyModuleUpdated(ModuleInfo module)
        {
            var args = new ModuleEventArgs();
            NotifyModuleUpdated(module, args);
        }
    }
}
