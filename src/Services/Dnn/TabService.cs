/*
 * Extends DNN's TabController with page helpers. URLs are built through the navigation service,
 * and reordering goes through the data provider under the current user's id. Pages can be exported
 * to and imported from XML, and deletion can remove a whole subtree. Subtree deletion calls
 * TabController's non-public HardDeleteTabInternal through a delegate compiled from an expression
 * tree on first use and reused after that.
 */
using SelteRo.Common2.Providers.Dnn;
using DotNetNuke.Abstractions.Portals;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.IO;
using System.Reflection;
using System.Xml;

namespace SelteRo.Common2.Services.Dnn
{
    public class TabService : TabController, ITabService
    {
        #region props

        private readonly INavigationService navigationService;
        private readonly IGlobalsService globalsService;
        private readonly IDataProvider dataProvider;
        private readonly IUserService userService;
        /// <summary>
        /// Compiled once, on first use; it calls HardDeleteTabInternal on this instance with
        /// parameters copied from the method's own signature, which therefore has to fit
        /// Action&lt;int, int&gt;.
        /// </summary>
        private readonly Lazy<Action<int, int>> _hardDeleteTabInternal;

        #endregion

        #region ctor

        public TabService(
            INavigationService navigationService,
            IGlobalsService globalsService,
            IDataProvider dataProvider,
            IUserService userService)
        {
            this.navigationService = navigationService;
            this.globalsService = globalsService;
            this.dataProvider = dataProvider;
            this.userService = userService;

            _hardDeleteTabInternal = new Lazy<Action<int, int>>(() =>
            {
                var method = typeof (TabController).GetMethod("HardDeleteTabInternal", BindingFlags.Instance | BindingFlags.NonPublic);

                var prms = new List<ParameterExpression>();
                foreach (var prm in method.GetParameters())
                {
                    prms.Add(Expression.Parameter(prm.ParameterType, prm.Name));
                }
                // Expression.Constant(this) binds the compiled call to this TabService instance.
                return Expression.Lambda<Action<int, int>>(Expression.Call(Expression.Constant(this), method, prms), prms).Compile();
            });
        }

        #endregion

        #region publics

        public TabInfo CurrentPage => TabController.CurrentPage;

        public int GetTabByTabPath(int portalId, string tabPath, string cultureCode)
        {
            return TabController.GetTabByTabPath(portalId, tabPath, cultureCode);
        }

        public List<TabInfo> GetTabsByParent(int portalId, int parentId)
        {
            // The interface takes portalId first, but DNN's call takes parentId first, so the
            // arguments are swapped here.
            return TabController.GetTabsByParent(parentId, portalId);
        }

        public string GetUrl(int tabId)
        {
            return navigationService.NavigateURL(tabId);
        }

        public string GetUrl(int tabId, IPortalSettings portalSettings)
        {
            return navigationService.NavigateURL(tabId, portalSettings);
        }

        public void UpdateTabOrder(TabInfo tab, int newTabOrder)
        {
            var currentUserInfo = userService.GetCurrentUserInfo();

            // Passes the tab's current ParentId, so the order changes within the existing parent,
            // recorded under the current user's id.
            dataProvider.UpdateTabOrder(tab.TabID, newTabOrder, tab.ParentId, currentUserInfo.UserID);
        }

        public string ExportTab(TabInfo tab, bool noPanes, bool includeContent)
        {
            // With noPanes, content is never requested, because the panes node is removed after
            // serialising anyway.
            includeContent = noPanes ? false : includeContent;

            // A null resolver stops the document from resolving external resources.
            var xmlDoc = new XmlDocument { XmlResolver = null };
            TabController.SerializeTab(xmlDoc, tab, includeContent);

            //if no panes are requested then remove it from resulting exported tabs
            if (noPanes)
            {
                var panesNode = xmlDoc.DocumentElement.SelectSingleNode("panes");
                if (panesNode != null)
                {
                    xmlDoc.DocumentElement.RemoveChild(panesNode);
                }
            }

            using (var sw = new StringWriter())
            {
                using (var xmlWriter = new XmlTextWriter(sw))
                {
                    //format the output
                    xmlWriter.Formatting = Formatting.Indented;
                    xmlWriter.IndentChar = ' ';
                    xmlWriter.Indentation = 4;

                    // Only the document element is written, so no XML declaration precedes it; the
                    // output is indented by four spaces.
                    xmlDoc.DocumentElement.WriteTo(xmlWriter);
                }

                return sw.ToString();
            }
        }

        public TabInfo ImportTab(XmlNode tabNode, TabInfo tab, int portalId)
        {
            // Imports in Merge mode.
            return TabController.DeserializeTab(tabNode, tab, portalId, PortalTemplateModuleAction.Merge);
        }

        #endregion

        /// <summary>
        /// An explicit interface implementation: only calls through ITabService reach this version,
        /// while calls on a TabService reference use the inherited DeleteTab.
        /// </summary>
        void ITabService.DeleteTab(int tabId, int portalId, bool deleteDescendants)
        {
            if (deleteDescendants)
            {
                var tabs = GetTabsByPortal(portalId);

                // Descendants are deleted deepest level first, so children go before their
                // parents; for example, levels 3, 2 and 1 are removed in that order.
                foreach (var descendant in tabs.DescendentsOf(tabId).OrderByDescending(tab => tab.Level))
                {
                    HardDeleteTabInternal(descendant.TabID, portalId);
                }
            }
            // The portal's tab cache is cleared after the descendants are removed and before the
            // tab itself is deleted through the normal DeleteTab.
            ClearCache(portalId);
            DeleteTab(tabId, portalId);

        }

        private void HardDeleteTabInternal(int tabId, int portalId)
        {
            _hardDeleteTabInternal.Value(tabId, portalId);
        }

        public string GenerateTabPath(int parentId, string tabName)
        {
            // Collapses doubled slashes; for example, "//Home//About" becomes "/Home/About".
            return globalsService.GenerateTabPath(parentId, tabName).Replace("//", "/");
        }
    }
}
