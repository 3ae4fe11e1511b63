/*
 * Checks two paths through the root container: notifications sent through IEventInvoker reach a
 * site module's registrar, and module updates are relayed to the site's EventManager. The second
 * test starts a local HttpListener and reads from it through each named HTTP service.
 * TestEventRegistrar is created from the module definition that SiteFixture writes. Its static
 * Received list is filled for the whole test run, so the first test's exact-list check depends on
 * no other test raising connector updates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Framework;
using DotNetNuke.Entities;
using PlantAnApp.Connectors.Models;
using GlobalContainer = SelteRo.Common2.IoC.GlobalContainer;
using SelteRo.Common2.Services.Events;
using SelteRo.Common2.Services.Threading;
using Xunit;

namespace SelteRo.Common2.Tests
{
    /// <summary>A site module's event registrar, registered by the IoCServices definition the test site holds (SiteFixture).</summary>
    public class TestEventRegistrar : IEventRegistrar
    {
        public static readonly List<EventArgs> Received = new List<EventArgs>();

        /// <summary>
        /// Only OnConnectorUpdated is subscribed, so the deleted notification sent in the test
        /// never lands in Received.
        /// </summary>
        public void Register(IEventService eventService) => eventService.OnConnectorUpdated += (sender, args) => Received.Add(args);
    }

    [Collection("Site")]
    public class EventsAndHttpTests
    {
        [Fact]
        public void J14_registrars_get_the_events_they_subscribed_to_and_module_updates_reach_the_site()
        {
            var invoker = GlobalContainer.RootProvider.Resolve<IEventInvoker>();
            var updated = new ConnectorChangeEventArgs();
            invoker.NotifyConnectorUpdated(updated);
            invoker.NotifyConnectorDeleted(new ConnectorChangeEventArgs());
            // The list holds exactly the updated args: the deleted notification is raised but has
            // no subscriber here.
            Assert.Equal(new EventArgs[] { updated }, TestEventRegistrar.Received);

            ModuleEventArgs relayed = null;
            ((EventManager)ServiceLocator<IEventManager, EventManager>.Instance).ModuleUpdated += (sender, args) => relayed = args;
            var module = new ModuleInfo { ModuleID = 7 };
            invoker.NotifyModuleUpdated(module);
            // Assert.Same shows that the relayed args carry the very ModuleInfo instance that was
            // passed to NotifyModuleUpdated.
            Assert.Same(module, relayed.Module);
        }

        [Fact]
        public void J16_named_http_services_read_a_local_server()
        {
            // Binding port 0 lets the system choose a free port. The listener is then stopped so
            // that HttpListener can take the same port through the prefix.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            var prefix = "http://127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port + "/";
            tcp.Stop();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                // The server answers exactly two requests, one for each service name in the loop
                // below. Disposing the writer closes the response stream, which ends each
                // response.
                var server = Task.Run(() =>
                {
                    for (var i = 0; i < 2; i++)
                    {
                        var context = listener.GetContext();
                        using (var writer = new StreamWriter(context.Response.OutputStream))
                            writer.Write("hello");
                    }
                });
                var factory = GlobalContainer.RootProvider.Resolve<IHttpServiceFactory>();
                foreach (var name in new[] { Constants.Global.DnnProxyHttpService, "AutomaticDecompressionHttpService" })
                {
                    var http = factory.Create(name);
                    // Creating the same name a second time returns the same instance.
                    Assert.Same(http, factory.Create(name));
                    Assert.Equal("hello", http.ReadAsString(http.Get(prefix + "data")));
                }
                // Waits up to five seconds for the server task before the listener is disposed.
                server.Wait(5000);
            }
            Assert.ThrowsAny<Exception>(() => GlobalContainer.RootProvider.Resolve<IHttpServiceFactory>().Create("unknown"));
        }
    }
}
