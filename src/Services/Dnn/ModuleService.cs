/*
 * Extends the DNN module controller with module operations: creating and caching business
 * controller instances, gathering search documents from them, building absolute module URLs,
 * exporting and importing module XML, and placing an existing module onto another tab. Business
 * controllers are created from their class name through reflection. GetSearchItems uses instances
 * cached in a static map shared by every ModuleService, while GetSearchableExtensions and
 * AddExistingModule create fresh ones. A full copy adds the new module first, then exports content
 * from the source controller and imports it under the new id, with a thread-level flag set around
 * that step. The injected services supply the current portal alias, URLs, users, tab settings,
 * logging and event logs.
 */
using SelteRo.Common2.Services.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml;
using DotNetNuke.Abstractions.Logging;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Content;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Framework;
using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Services.Search;
using DotNetNuke.Services.Search.Entities;
using PlantAnApp.Lib.Helpers.Types.Extensions;
using SelteRo.Common2.Services.Logging;

namespace SelteRo.Common2.Services.Dnn
{
    public class ModuleService : ModuleController, IModuleService
    {
        private readonly IPortalService portalService;
        private readonly IUserService userService;
        private readonly IEventLogService eventLogService;
        private readonly ILogger logger;
        private readonly IGlobalsService globalsService;
        private readonly INavigationService navigationService;
        private readonly ITabService tabService;
        /// <summary>
        /// This is the lower bound for change dates: one day after the smallest value SqlDateTime
        /// can hold. It is used whenever no usable start date is given for a search.
        /// </summary>
        private readonly DateTimeOffset MinDateSqlSafe = (DateTimeOffset) SqlDateTime.MinValue.Value.AddDays(1);

        /// <summary>
        /// The map is static, so one controller per class name is kept for the life of the process
        /// and shared by all ModuleService instances. Keys compare as ordinary case-sensitive
        /// strings.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> _cachedBusinessControllers = new ConcurrentDictionary<string, object>();

        public ModuleService(ILogger logger, INavigationService navigationService, 
            IGlobalsService globalsService, IEventLogService eventLogService, IPortalService portalService,
            ITabService tabService, IUserService userService)
        {
            this.portalService = portalService;
            this.userService = userService;
            this.eventLogService = eventLogService;
            this.logger = logger;
            this.navigationService = navigationService;
            this.globalsService = globalsService;
            this.tabService = tabService;
        }
    
        /// <summary>
        /// Returns null when the module's desktop module names no business controller class.
        /// Otherwise it returns the instance cached under that class name, creating it on the first
        /// request. If several threads make the first request at once, the factory may run more
        /// than once, but GetOrAdd stores and returns a single instance.
        /// </summary>
        public object GetBusinessControllerInstanceCached(ModuleInfo module)
        {
            if (string.IsNullOrEmpty(module.DesktopModule.BusinessControllerClass))
                return null;

            return _cachedBusinessControllers.GetOrAdd(
                module.DesktopModule.BusinessControllerClass,
                (className) => DotNetNuke.Framework.Reflection.CreateObject(className, className));
        }

        /// <summary>
        /// Lists the portal's desktop modules whose business controller implements ISearchable or
        /// whose direct base type is named ModuleSearchBase. A new controller is created for each
        /// extension. An extension whose controller cannot be created or inspected throws inside
        /// the loop; the empty catch skips it and the scan goes on.
        /// </summary>
        public IList<DesktopModuleInfo> GetSearchableExtensions(int portalId)
        {
            var dnnList = new List<DesktopModuleInfo>();
            var extensions = DesktopModuleController.GetDesktopModules(portalId);
            foreach (var extension in extensions.Values)
            {
                try
                {
                    object businessController = DotNetNuke.Framework.Reflection.CreateObject(extension.BusinessControllerClass, extension.BusinessControllerClass);
                    // This part of the test compares only the name of the immediate base class, so
                    // a controller two levels below ModuleSearchBase matches only through
                    // ISearchable.
                    if (businessController is ISearchable || businessController.GetType().BaseType.Name == "ModuleSearchBase")
                    {
                        dnnList.Add(extension);
                    }
                }                
                catch
                {
                }
            }

            return dnnList;
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the caller enumerates the result, including
        /// the AllowIndex check and controller creation. It yields nothing when the tab module
        /// setting AllowIndex is present and false, or when no business controller is configured.
        /// </summary>
        public IEnumerable<SearchDocument> GetSearchItems(ModuleInfo module, DateTimeOffset? since)
        {
            if (module.TabModuleSettings.ContainsKey("AllowIndex") &&
                !module.TabModuleSettings["AllowIndex"].ToBool())
                yield break;

            var businessController = GetBusinessControllerInstanceCached(module);
            if (businessController == null)
                yield break;

            // A null start, or one at or before MinDateSqlSafe, becomes MinDateSqlSafe. Any other
            // start is converted to UTC with a zero offset; for example, 10:00 at +02:00 becomes
            // 08:00, and that DateTime is what gets passed on.
            var modifiedSince = (since != null && since.Value > MinDateSqlSafe) ? (DateTimeOffset)since.Value.UtcDateTime : MinDateSqlSafe;

            // ModuleSearchBase is tested first, so a controller that is also ISearchable is read
            // only through GetModifiedSearchDocuments and that method's own change filter.
            if (businessController is ModuleSearchBase)
            {
                var items = (businessController as ModuleSearchBase).GetModifiedSearchDocuments(module, modifiedSince.DateTime);
                
                if (items == null)
                    yield break;

                if (items.Count == 0)
                    yield break;
            
                foreach (var item in items)
                {
                    yield return item;
                }

            }else if (businessController is ISearchable)
            {
                var items = (businessController as ISearchable).GetSearchItems(module);
                if (items == null)
                    yield break;

                if (items.Count==0)
                    yield break;
               
                // ISearchable returns every item, so the date filter is applied here. An item
                // whose PubDate is earlier than the start is skipped, and one exactly at the start
                // is kept.
                foreach (SearchItemInfo item in items)
                {
                    if (item.PubDate < modifiedSince.DateTime)
                        continue;

                    // Each item is mapped field by field into an active SearchDocument. Its GUID
                    // becomes the query string and its search key becomes the unique key.
                    yield return new SearchDocument
                    {
                        AuthorUserId = item.Author,
                        Body = item.Content,
                        Description = item.Description,
                        QueryString = item.GUID,
                        ModuleId = item.ModuleId,
                        ModifiedTimeUtc = item.PubDate,
                        UniqueKey = item.SearchKey,
                        Title = item.Title,
                        IsActive = true
                    };
                }
            }
        }
        
        /// <summary>
        /// Builds the query parameters as name and value pairs in one flat array. With moduleId 12
        /// and printMode true the array is mid, 12, dnnprintmode, true, and a moduleId of zero or
        /// less adds no mid pair. The resulting URL is made absolute, and when noSkin is set it is
        /// passed through SetPrintModeOrSkin with false and true.
        /// </summary>
        public Uri GetModuleUrl(int tabId, int moduleId, bool printMode, bool noSkin)
        {
            var qs = new List<string>();

            if (moduleId > 0)
            {
                qs.Add("mid");
                qs.Add(moduleId.ToString());
            }

            if (printMode)
            {
                qs.Add("dnnprintmode");
                qs.Add("true");
            }

            var urlTab = navigationService.NavigateURL(tabId, "", qs.ToArray());

            var uri = GetAbsoluteUri(urlTab);

            if (noSkin)
                uri = globalsService.SetPrintModeOrSkin(uri, false, true);

            return uri;
        }

        /// <summary>
        /// Returns an absolute URL unchanged. A relative URL is appended to the current portal
        /// alias path with exactly one slash between them: alias path /child/ and URL /Home/tabid/5
        /// give path /child/Home/tabid/5, on the alias scheme and host.
        /// </summary>
        private Uri GetAbsoluteUri(string urlToModule)
        {
            var uri = new Uri(urlToModule, UriKind.RelativeOrAbsolute);
            if (uri.IsAbsoluteUri) return uri;

            var urlPortal = portalService.GetCurrentPortalAliasUri();
            return new Uri(urlPortal, (urlPortal.AbsolutePath.TrimEnd('/') + '/' + urlToModule.TrimStart('/')));
        }

        /// <summary>
        /// Only XmlException is wrapped, in an exception whose message includes the whole raw XML.
        /// Any other exception from Globals.GetContent passes through unchanged.
        /// </summary>
        public XmlNode GetImportNode(string rawXml, string moduleName)
        {
            try
            {
                return Globals.GetContent(rawXml, moduleName);
            }
            catch (XmlException exc)
            {
                throw new Exception("Failed to import content " + rawXml, exc);
            }
        }

        public void ImportModule(XmlNode moduleNode, ModuleInfo module, TabInfo tab)
        {
            // The portal and tab ids come from the supplied tab, not from the module.
            ModuleController.DeserializeModule(moduleNode, module, tab.PortalID, tab.TabID);
        }

        /// <summary>
        /// Serializes the module into a new document with external resolution switched off. It then
        /// adds controller content when available, tags the node with type and version attributes,
        /// and returns the node as XML text indented by four spaces.
        /// </summary>
        public string ExportModule(ModuleInfo module)
        {
            var document = new XmlDocument {XmlResolver = null};
            var modNode = ModuleController.SerializeModule(document, module, false);
            AddContent(modNode, module);

            var xmlAttribute = document.CreateAttribute("type");
            // Keeps only the letters and digits of the module name, in either case: My Module-2
            // becomes MyModule2, and a null name gives an empty type.
            xmlAttribute.Value = Regex.Replace(module.DesktopModule.ModuleName ?? "", @"[^a-z0-9]", "", RegexOptions.IgnoreCase);
            modNode.Attributes.Append(xmlAttribute);
            xmlAttribute = document.CreateAttribute("version");
            xmlAttribute.Value = module.DesktopModule.Version;
            modNode.Attributes.Append(xmlAttribute);

            using (var sw = new StringWriter())
            {
                using (var writer = new XmlTextWriter(sw))
                {
                    writer.Formatting = System.Xml.Formatting.Indented;
                    writer.IndentChar = ' ';
                    writer.Indentation = 4;
                    modNode.WriteTo(writer);
                }

                // The XmlTextWriter is disposed first, so all its output is flushed into the
                // StringWriter before the text is read.
                return sw.ToString();
            }
        }

        /// <summary>
        /// Adds a content element only for portable modules that name a business controller class.
        /// Any failure, including a class name that Type.GetType cannot resolve, is caught and
        /// logged, so the export still returns the module XML, just without content.
        /// </summary>
        private void AddContent(XmlNode nodeModule, ModuleInfo module)
        {
            if (!string.IsNullOrEmpty(module.DesktopModule.BusinessControllerClass) &&
                module.DesktopModule.IsPortable)
            {
                try
                {
                    Type businessControllerClass = Type.GetType(module.DesktopModule.BusinessControllerClass);
                    if (businessControllerClass == null)
                    {
                        throw new Exception("Could not resolve the type specified by the module BusinessControllerClass: " + module.DesktopModule.BusinessControllerClass + ".");
                    }

                    // A type that does not implement IPortable gives null from the as cast, and
                    // then no content is added.
                    var controller = Activator.CreateInstance(businessControllerClass) as IPortable;
                    if (controller != null)
                    {
                        var content = Convert.ToString(controller.ExportModule(module.ModuleID));
                        if (!string.IsNullOrEmpty(content))
                        {
                            content = XmlUtils.RemoveInvalidXmlCharacters(content);

                            if (nodeModule.OwnerDocument != null)
                            {
                                var nodeContent = nodeModule.OwnerDocument.GetElementById("content");
                                if (nodeContent != null)
                                {
                                    nodeModule.OwnerDocument.RemoveChild(nodeContent);
                                }
                                
                                nodeContent = nodeModule.OwnerDocument.CreateElement("content"); 

                                var xmlAttribute = nodeModule.OwnerDocument.CreateAttribute("type");
                                xmlAttribute.Value = globalsService.CleanName(module.DesktopModule.ModuleName);
                                nodeContent.Attributes?.Append(xmlAttribute);

                                xmlAttribute = nodeModule.OwnerDocument.CreateAttribute("version");
                                xmlAttribute.Value = module.DesktopModule.Version;
                                nodeContent.Attributes?.Append(xmlAttribute);

                                content = HttpUtility.HtmlEncode(content); //HtmlEncode content
                                nodeContent.InnerXml = XmlUtils.XMLEncode(content); //XMLEncode content

                                nodeModule.AppendChild(nodeContent);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error($"Failed to get module content when exporting module. (ModuleId: {module.ModuleID})", ex);
                }
            }
        }
        #region From DotNetNuke - Clone module

        /// <summary>
        /// Places a module from originTab onto targetTab and returns the resulting module id. With
        /// makeACopy the clone gets a new module id, copies of the module and tab module settings,
        /// and content carried over through the controller's IPortable export and import. Otherwise
        /// the clone keeps the source module's id and only the tab module settings are copied. A
        /// null originTab, targetTab or portal throws ArgumentNullException, and a module not found
        /// on originTab throws InternalException.
        /// </summary>
        public int AddExistingModule(int moduleId, TabInfo originTab, TabInfo targetTab, int position, string pane, string align, bool makeACopy, PortalSettings portal, int userID)
        {
            if (originTab == null)
            {
                throw new ArgumentNullException("originTab");
            }

            if (targetTab == null)
            {
                throw new ArgumentNullException("targetTab");
            }
            
            if (portal == null)
            {
                throw new ArgumentNullException("portal");
            }

            // Even positions are raised to the next odd number: 4 becomes 5, 3 stays 3, and -2
            // becomes -1.
            if ((position % 2) == 0)
            {
                position++;
            }

            // Stays -1 when the user cannot be found in the portal. That value is then passed to
            // the content import and the event log.
            int createdByUserId = -1;
            var portalId = portal.PortalId;
            var createdByUser = userService.GetUser(portalId, userID);
            if (createdByUser != null)
            {
                createdByUserId = createdByUser.UserID;
            }

            var sourceModule = GetModule(moduleId, originTab.TabID, true);
            if (sourceModule == null)
            {
                throw new global::PlantAnApp.Exceptions.InternalException(
                    $"Couldn't find the module with the module id {moduleId}.");
            }

            // The clone gets a fresh unique id and a null tab module id before it is placed on the
            // target tab at the given position, pane and alignment.
            var newModule = sourceModule.Clone();
            newModule.UniqueId = Guid.NewGuid();
            newModule.TabModuleID = Null.NullInteger;
            newModule.PortalID = portalId;
            newModule.TabID = targetTab.TabID;
            newModule.ModuleOrder = position;
            newModule.Alignment = align;
            newModule.PaneName = pane;

            if (makeACopy)
            {
                newModule.ModuleID = Null.NullInteger;
                // Both settings collections are cleared and refilled key by key from the source
                // module, so the copy holds exactly the source's entries.
                newModule.ModuleSettings.Clear();
                foreach (var key in sourceModule.ModuleSettings.Keys)
                {
                    newModule.ModuleSettings.Add(key, sourceModule.ModuleSettings[key]);
                }

                newModule.TabModuleSettings.Clear();
                foreach (var key in sourceModule.TabModuleSettings.Keys)
                {
                    newModule.TabModuleSettings.Add(key, sourceModule.TabModuleSettings[key]);
                }

                // The new id must be stored before the content import, which targets newModule.ModuleID.
                newModule.ModuleID = AddModule(newModule);
                // Finally add custom data
                if (!string.IsNullOrEmpty(newModule.DesktopModule.BusinessControllerClass))
                {
                    var controller = DotNetNuke.Framework.Reflection.CreateObject(newModule.DesktopModule.BusinessControllerClass, newModule.DesktopModule.BusinessControllerClass) as IPortable;
                    if (controller != null)
                    {
                        try
                        {
                            // The thread flag is set only around the export and import. The
                            // finally block clears it even when either step throws, so later work
                            // on the same thread sees it reset.
                            SetCloneModuleContext(true);
                            
                            // Content is exported from the source module id passed in, not from
                            // the clone. An empty export skips the import.
                            var content = Convert.ToString(controller.ExportModule(moduleId));
                            if (!string.IsNullOrEmpty(content))
                            {
                                controller.ImportModule(newModule.ModuleID, content, newModule.DesktopModule.Version, createdByUserId);
                            }
                        }
                        finally
                        {
                            SetCloneModuleContext(false);
                        }
                    }
                }
            }
            else
            {
                //For linked copies just copy the tabmodule settings
                newModule.TabModuleSettings.Clear();
                foreach (var key in sourceModule.TabModuleSettings.Keys)
                {
                    newModule.TabModuleSettings.Add(key, sourceModule.TabModuleSettings[key]);
                }
                // The id returned by AddModule is not kept in this branch, so the method returns
                // newModule.ModuleID as it stood after cloning.
                AddModule(newModule);
            }

            // The origin tab's custom stylesheet is copied only when the target has none, so an
            // existing target stylesheet is never replaced.
            if (CheckForTabStyleCopy(originTab, targetTab))
            {
                tabService.UpdateTabSetting(targetTab.TabID, "CustomStylesheet", originTab.TabSettings["CustomStylesheet"].ToString());
            }

            // The log entry uses the current request's portal settings, not the portal argument.
            eventLogService.AddLog(newModule, PortalSettings.Current, createdByUserId, "", EventLogType.MODULE_CREATED);
            return newModule.ModuleID; // return the new module copy id
        }

        /// <summary>
        /// True only when the origin tab has a non-empty CustomStylesheet setting and the target
        /// tab either lacks that setting or has it empty. targetTab is not null-checked here
        /// because AddExistingModule has already rejected a null value.
        /// </summary>
        private bool CheckForTabStyleCopy(TabInfo originalTab, TabInfo targetTab)
        {
            return originalTab != null
                   && originalTab.TabSettings.ContainsKey("CustomStylesheet")
                   && !string.IsNullOrEmpty(originalTab.TabSettings["CustomStylesheet"].ToString())
                   && (!targetTab.TabSettings.ContainsKey("CustomStylesheet")
                       || string.IsNullOrEmpty(targetTab.TabSettings["CustomStylesheet"].ToString()));
        }

        private void SetCloneModuleContext(bool cloneModuleContext)
        {
            // Stores True or False as text in the named thread data slot CloneModuleContext. The
            // slot holds a separate value per thread, so other threads are unaffected.
            Thread.SetData(Thread.GetNamedDataSlot("CloneModuleContext"), cloneModuleContext ? bool.TrueString : bool.FalseString);
        }
        #endregion
    }
}
