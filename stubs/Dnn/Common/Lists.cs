// Stand-in for DNN's lists (DotNetNuke.Common.Lists): list entries such as countries and their regions, held by the in-memory site.
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Data;

namespace DotNetNuke.Common.Lists
{
    public class ListEntryInfo
    {
        public int EntryID { get; set; } = -1;
        public int PortalID { get; set; } = -1;
        public string ListName { get; set; }
        public string Value { get; set; }
        public string Text { get; set; }
        /// <summary>The key of the entry this entry is under ("" for top-level entries).</summary>
        public string ParentKey { get; set; } = "";
        public int SortOrder { get; set; }

        /// <summary>"{parent key}.{list name}.{value}", e.g. "Country.US" for a top-level country.</summary>
    }

    public class ListEntryInfoCollection : List<ListEntryInfo>
    {
        public ListEntryInfoCollection() { }
        public ListEntryInfoCollection(IEnumerable<ListEntryInfo> entries) : base(entries) { }
    }

    public class ListController
    {
        /// <summary>The list's entries under the parent key ("" for the top level), in sort order.</summary>
        public IEnumerable<ListEntryInfo> GetListEntryInfoItems(string listName, string parentKey = "", int portalId = -1) =>
            InMemorySite.ListEntries.ToList()
                .Where(e => e.ListName == listName && e.ParentKey == (parentKey ?? "") && (portalId == -1 || e.PortalID == -1 || e.PortalID == portalId))
                .OrderBy(e => e.SortOrder).ThenBy(e => e.Text).ToList();

        public ListEntryInfoCollection GetListEntryInfoCollection(string listName, string parentKey = "", int portalId = -1) =>
            new ListEntryInfoCollection(GetListEntryInfoItems(listName, parentKey, portalId));

        public ListEntryInfo GetListEntryInfo(int entryId) => InMemorySite.ListEntries.ToList().FirstOrDefault(e => e.EntryID == entryId);
    }
}
