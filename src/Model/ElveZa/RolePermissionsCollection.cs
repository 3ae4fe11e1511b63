/*
 * Maps role names, compared case-insensitively, to lists of permission names. The copy constructor
 * builds a new list for each role and drops duplicates that differ only in case while keeping the
 * first one seen, so [Edit, edit, View] becomes [Edit, View].
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelteRo.Common2.Model.ElveZa
{
    public sealed class RolePermissionsCollection : Dictionary<string, List<string>>
    {
        public RolePermissionsCollection()
            :
                base(StringComparer.OrdinalIgnoreCase)
        {

        }


        public RolePermissionsCollection(IDictionary<string, List<string>> dictionary) : this()
        {
            foreach (var pair in dictionary)
                Add(pair.Key, pair.Value.Distinct(StringComparer.OrdinalIgnoreCase).ToList());
        }
    }
}
