using SelteRo.Common.Actions;
using DotNetNuke.Common.Lists;
using PlantAnApp.Lists.Models;
using System.Collections.Generic;

namespace SelteRo.Common2.Services.Dnn
{
    /// <summary>
    /// Allow getting DNN Lists
    /// </summary>
    public interface IDnnListService
    {
        /// <summary>
        /// A datasource can be a ListManager datasource, represented by the fullname of the datasource with the separator ':' and 
        /// an optional parameter, also separated by the character ':'. Eg: 'CustomList:PlantAnApp:6'
        /// </summary>
        /// <param name="ListName">The list name</param>
        /// <returns></returns>
        ListEntryInfoCollection GetListEntryInfoCollection(string ListName);

        /// <summary>
        /// Gets a collection of DNN ListEntryInfo from a specific list name and parent key
        /// </summary>
        /// <param name="ListName"></param>
        /// <param name="ParentKey">Can be a child like 'entrytype'</param>
        /// <returns></returns>
        ListEntryInfoCollection GetListEntryInfoCollection(string ListName, string ParentKey);

        /// <summary>
        /// Get a list of DNN ListEntryInfo items, not the origina DNN object.
        /// </summary>
        /// <param name="listName"></param>
        /// <returns></returns>
        IEnumerable<ListEntryInfo> GetListEntryInfoItems(string listName);

        /// <summary>
        /// Converts a DNN list to a IEnumerable of <see cref="ListItem"/>
        /// </summary>
        /// <param name="listKey"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        IEnumerable<ListItem> GetOptions(string listKey, ActionContext context);

        /// <summary>
        /// Gets a ListEntryInfo item by id
        /// </summary>
        /// <param name="entryId"></param>
        /// <returns></returns>
        ListEntryInfo GetListEntryInfo(int entryId);
    }
}
