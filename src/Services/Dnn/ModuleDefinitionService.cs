using System.Collections.Generic;
using DotNetNuke.Entities.Modules.Definitions;

namespace SelteRo.Common2.Services.Dnn
{
    /// <summary>
    /// Thin wrapper that exposes the static ModuleDefinitionController lookups through the
    /// IModuleDefinitionService interface, so callers can depend on the interface.
    /// </summary>
    public class ModuleDefinitionService : ModuleDefinitionController, IModuleDefinitionService
    {
        /// <summary>
        /// Gets all the module definitions.
        /// </summary>
        public Dictionary<int, ModuleDefinitionInfo> GetModuleDefinitions()
        {
            // Returns every module definition keyed by its definition id, as the static controller
            // provides them.
            return ModuleDefinitionController.GetModuleDefinitions();
        }

        /// <summary>
        /// Gets the module definition by friendly name.
        /// </summary>
        /// <param name="defFriendlyName">Name of the def friendly.</param>
        public ModuleDefinitionInfo GetModuleDefinitionByFriendlyName(string defFriendlyName)
        {
            return ModuleDefinitionController.GetModuleDefinitionByFriendlyName(defFriendlyName);
        }

        /// <summary>
        /// Gets the module definition by friendly name.
        /// </summary>
        /// <param name="defFriendlyName">Name of the def friendly.</param>
        /// <param name="desktopModuleId">The desktop module id.</param>
        public ModuleDefinitionInfo GetModuleDefinitionByFriendlyName(string defFriendlyName, int desktopModuleId)
        {
            return ModuleDefinitionController.GetModuleDefinitionByFriendlyName(defFriendlyName, desktopModuleId);
        }
    }
}
