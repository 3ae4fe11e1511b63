/*
 * Turns DNN list entries into ListItem values for option lists. The country list is read on its
 * own, and every other list is read as children of the country whose code sits in the action
 * context's data store. The class inherits ListController and exposes part of its lookup methods
 * through IDnnListService by plain forwarding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRo.Common.Actions;
using DotNetNuke.Common.Lists;
using PlantAnApp.Lists.Models;

namespace SelteRo.Common2.Services.Dnn
{
    public class DnnListService : ListController, IDnnListService
    {
        public IEnumerable<ListItem> GetOptions(string listKey, ActionContext context)
        {
            IEnumerable<ListEntryInfo> optionsList;

            if (listKey == "Country")
            {
                optionsList = GetListEntryInfoItems(listKey);
            }
            else
            {
                // A null stored value, or one whose ToString returns null, ends the call with an
                // exception before any list is read.
                var countryCode = context.DataStore["Country:CountryCode"]?.ToString();
                if (countryCode == null)
                    throw new Exception("Country value for " + listKey + " not found.");

                // Example: code "RO" gives the parent key "Country.RO".
                optionsList = GetListEntryInfoItems(listKey, "Country." + countryCode);
            }

            // Select is deferred, so the mapping to ListItem runs only when the caller enumerates
            // the result.
            return optionsList.Select(li => new ListItem(
                li.Text,
                li.Value,
                li.EntryID.ToString())
            );
        }
        
        ListEntryInfoCollection IDnnListService.GetListEntryInfoCollection(string ListName)
        {
            return GetListEntryInfoCollection(ListName);
        }

        ListEntryInfoCollection IDnnListService.GetListEntryInfoCollection(string ListName, string ParentKey)
        {
            return GetListEntryInfoCollection(ListName, ParentKey);
        }

        IEnumerable<ListEntryInfo> IDnnListService.GetListEntryInfoItems(string listName)
        {
            return GetListEntryInfoItems(listName);
        }

        ListEntryInfo IDnnListService.GetListEntryInfo(int entryId)
        {
            return GetListEntryInfo(entryId);
        }
    }
}
