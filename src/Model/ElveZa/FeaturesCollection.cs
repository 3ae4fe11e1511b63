/*
 * Maps feature names, compared case-insensitively, to their permission collections; the copy
 * constructor stores the result of Clone for each value rather than the source's own instances.
 */
using System;
using System.Collections.Generic;

namespace SelteRo.Common2.Model.ElveZa
{
    public sealed class FeaturesCollection : Dictionary<string, FeaturePermissionsCollection>
    {
        public FeaturesCollection()
            :
                base(StringComparer.OrdinalIgnoreCase)
        {

        }

        public FeaturesCollection(IDictionary<string, FeaturePermissionsCollection> dictionary) : this()
        {
            // Keys that differ only in case, which a case-sensitive source can hold, make Add
            // throw ArgumentException.
            foreach (var pair in dictionary)
                Add(pair.Key, pair.Value.Clone());
        }
    }

}
