using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Search.Entities;
using System;
using System.Collections.Generic;
using System.Xml;

namespace SelteRo.Common2.Services.Dnn
{
    /// <summary>
    /// Module service interface
    /// </summary>
    public interface IModuleService : IModuleController
    {
        /// <summary>
        /// Gets an instance of a <paramref name="module">business controller</paramref>. It caches all the types for faster resolvement. This does not provide module's settings.
        /// </summary>
        /// <param name="module">The module</param>
        /// <returns>An instance of the business controller</returns>
        object GetBusinessControllerInstanceCached(ModuleInfo module);

        /// <summary>
        /// Gets a list of all the modules with the SearchExtension
        /// </summary>
        /// <param name="portalId">The portal Id</param>
        /// <returns>The desktop modules</returns>
        IList<DesktopModuleInfo> GetSearchableExtensions(int portalId);

        /// <summary>
        /// Gets a list of all the items using the SearchExtension
        /// </summary>
        /// <param name="module">The module</param>
        /// <param name="since">The offset time for the refresh</param>
        /// <returns>The search items</returns>
        IEnumerable<SearchDocument> GetSearchItems(ModuleInfo module, DateTimeOffset? since);

        /// <summary>
        /// Gets the path info for a DNN module
        /// </summary>
        /// <param name="tabId"></param>
        /// <param name="moduleId"></param>
        /// <param name="printMode"></param>
        /// <param name="noSkin"></param>
        Uri GetModuleUrl(int tabId, int moduleId, bool printMode, bool noSkin);
        /// <summary>
        /// makeACopy chooses between placing the same module on another page and creating a copy;
        /// position, pane and align set where it appears.
        /// </summary>
        int AddExistingModule(int moduleId, TabInfo originTab, TabInfo targetTab, int position, string pane, string align, bool makeACopy, PortalSettings portal, int userID);
        /// <summary>
        /// moduleName picks the module's node out of rawXml.
        /// </summary>
        XmlNode GetImportNode(string rawXml, string moduleName);
        /// <summary>
        /// Imports settings from moduleNode into a module that already exists on the tab.
        /// </summary>
        void ImportModule(XmlNode moduleNode, ModuleInfo module, TabInfo tab);
        /// <summary>
        /// Returns the module's export as a string.
        /// </summary>
        string ExportModule(ModuleInfo module);
    }
}
