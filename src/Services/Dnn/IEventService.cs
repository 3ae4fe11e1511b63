/*
 * Notifies that a module was updated, either alone or with event arguments such as
 * SchedulerJobModuleEventArgs.
 */
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;

namespace SelteRo.Common2.Services.Dnn
{
    public interface IEventService
    {
        void OnModuleUpdated(ModuleInfo module);
        void OnModuleUpdated(ModuleInfo module, ModuleEventArgs args);
    }
}
