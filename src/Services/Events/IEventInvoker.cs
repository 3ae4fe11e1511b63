/*
 * Raises notifications for connector, API method, automation job, module and upgrade changes.
 * Every method except NotifyModuleUpdated matches an event in IEventService and takes that event's
 * argument type, so an implementation can pass each call on to that event's subscribers.
 */
using SelteRo.Common2.Model.ApiEndpoint;
using SelteRo.Common2.Model.Automation;
using SelteRo.Common2.Model.Upgrade;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using PlantAnApp.Connectors.Models;
using System;

namespace SelteRo.Common2.Services.Events
{
    public interface IEventInvoker
    {
        void NotifyConnectorUpdated(ConnectorChangeEventArgs args);
        void NotifyConnectorDeleted(ConnectorChangeEventArgs args);

        void NotifyApiMethodCreated(ApiMethodEventArgs args);
        void NotifyApiMethodUpdated(ApiMethodEventArgs args);
        void NotifyApiMethodDeleted(ApiMethodEventArgs args);

        void NotifyAutomationJobAdded(JobEventArgs args);
        void NotifyAutomationJobUpdated(JobEventArgs args);
        void NotifyAutomationJobDeleted(JobEventArgs args);

        void NotifyModuleUpdated(ModuleInfo module);
        /// <summary>
        /// The second overload carries ModuleEventArgs alongside the module.
        /// </summary>
        void NotifyModuleUpdated(ModuleInfo module, ModuleEventArgs args);

        void NotifySystemUpgradeStarting(EventArgs args);

        void NotifyModuleUpgradeCompleted(ModuleUpgradeEventArgs moduleUpgradeEventArgs);
    }
}
