using DotNetNuke.Entities.Modules.Definitions;
using System.Collections.Generic;

namespace SelteRo.Common2.Services.Dnn
{
    /// <summary>
    /// Module info interface.
    /// </summary>
    public interface IModuleDefinitionService
    {
        /// <summary>
        /// Gets a list of the module definitions.
        /// </summary>
        /// <returns>The collection of modules.</returns>
        Dictionary<int, ModuleDefinitionInfo> GetModuleDefinitions();

        /// <summary>
        /// Gets the module definition by friendly name.
        /// </summary>
        /// <param name="defFriendlyName">The definition name.</param>
        /// <returns></returns>
        ModuleDefinitionInfo GetModuleDefinitionByFriendlyName(string defFriendlyName);

        /// <summary>
        /// The method retrives the <see cref="T:DotNetNuke.Entities.Modules.Definitions.ModuleDefinitionInfo">ModuleDefinitionInfo</see> of a given module's friendly name and desktop module ID.
        /// </summary>
        /// <param name="defFriendlyName">The definition friendly name.</param>
        /// <param name="desktopModuleId">The desktop module ID.</param>
        /// <returns>The <see cref="T:DotNetNuke.Entities.Modules.Definitions.ModuleDefinitionInfo">ModuleDefinitionInfo</see> of input module friendly name and desktop module ID.</returns>
        ModuleDefinitionInfo GetModuleDefinitionByFriendlyName(string defFriendlyName, int desktopModuleId);
    }
}
