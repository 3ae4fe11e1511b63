/*
 * Declares subscribable events for connector, automation job, API method, system upgrade and
 * module upgrade changes, each typed with its own EventArgs type. IEventInvoker's Notify methods
 * take the same argument types, and IEventRegistrar receives this service to subscribe.
 */
using SelteRo.Common2.Model.ApiEndpoint;
using SelteRo.Common2.Model.Automation;
using SelteRo.Common2.Model.Upgrade;
using PlantAnApp.Connectors.Models;
using System;

namespace SelteRo.Common2.Services.Events
{
    public interface IEventService
    {
        event EventHandler<ConnectorChangeEventArgs> OnConnectorUpdated;
        event EventHandler<ConnectorChangeEventArgs> OnConnectorDeleted;

        event EventHandler<JobEventArgs> OnAutomationJobAdded;
        event EventHandler<JobEventArgs> OnAutomationJobUpdated;
        event EventHandler<JobEventArgs> OnAutomationJobDeleted;

        event EventHandler<ApiMethodEventArgs> OnApiMethodCreated;
        event EventHandler<ApiMethodEventArgs> OnApiMethodUpdated;
        event EventHandler<ApiMethodEventArgs> OnApiMethodDeleted;

        /// <summary>
        /// Uses plain EventArgs, so handlers receive no upgrade details.
        /// </summary>
        event EventHandler<EventArgs> OnSystemUpgradeStarting;

        event EventHandler<ModuleUpgradeEventArgs> OnModuleUpgradeCompleted;
    }
}
