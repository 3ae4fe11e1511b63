// Stand-in for the maker's action context (SelteRo.Common.Actions): the portal and the named fields an action works with.
using System;
using System.Collections.Generic;
using DotNetNuke.Entities.Portals;

namespace SelteRo.Common.Actions
{
    public class ActionContext
    {
        public PortalSettings PortalSettings { get; set; }

        public ContextDataStore DataStore { get; } = new ContextDataStore();
    }

    /// <summary>Fields by name, case-insensitive; a missing name reads as null.</summary>
    public class ContextDataStore : Dictionary<string, object>
    {
        public ContextDataStore() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public new object this[string name]
        {
            get => TryGetValue(name, out var value) ? value : null;
            set => base[name] = value;
        }
    }

    public class ContextField
    {
        public string Name { get; set; }
        public object ValueObj { get; set; }

        public override string ToString() => ValueObj?.ToString();
    }

    /// <summary>An action read from the Common config folder.</summary>
    public class ActionDefinition : PlantAnApp.Specs.ISpec
    {
        public string Id { get; set; }
        public string TypeStr { get; set; }
    }
}
