// Stand-in for the maker's config folder spec providers (PlantAnApp.Lib.ConfigFolder): definitions read from the *.json files of a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DotNetNuke.Common;
using PlantAnApp.Lib.ConfigFolder.Models;
using PlantAnApp.Specs;
using SelteRo.Common;

namespace PlantAnApp.Lib.ConfigFolder.Models
{
    /// <summary>The common Config folder: &lt;site&gt;\DesktopModules\SelteRo\Common\Config\&lt;spec folder&gt;.</summary>
    public class CommonConfigLocator : ISpecsLocator
    {
        public string GetFolder(string specFolder)
        {
            return Path.Combine(Globals.ApplicationMapPath, "DesktopModules", "SelteRo", "Common", "Config", specFolder);
        }
    }
}

namespace PlantAnApp.Lib.ConfigFolder.Providers
{
    /// <summary>
    /// Definitions of TDef from the *.json files (JSON arrays) of the TDef's [SpecFolder] under the
    /// locator's folder, by id, case-insensitive; a later file's id replaces an earlier one. A file
    /// that cannot be read is skipped.
    /// </summary>
    public class ModuleFilesSpecProvider<TDef, TLocator> : ISpecsProvider<TDef>
        where TDef : class, ISpec
        where TLocator : ISpecsLocator
    {
        private readonly TLocator locator;

        public ModuleFilesSpecProvider(TLocator locator)
        {
            this.locator = locator;
        }

        public IDictionary<string, TDef> GetDefinitions()
        {
            var definitions = new Dictionary<string, TDef>(StringComparer.OrdinalIgnoreCase);
            var folderName = typeof(TDef).GetCustomAttribute<SpecFolderAttribute>(true)?.Folder
                ?? throw new InvalidOperationException(typeof(TDef).FullName + " names no [SpecFolder].");
            var folder = locator.GetFolder(folderName);
            if (!Directory.Exists(folder))
                return definitions;

            var idProperty = typeof(TDef).GetProperty("Id");
            foreach (var file in Directory.GetFiles(folder, "*.json").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                List<TDef> items;
                try
                {
                    items = JsonUtil.DeserializeObject<List<TDef>>(File.ReadAllText(file), new DeserializationOptions { ObjectToSettingsDictionary = true, ObjectToArray = true });
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError($"Failed to read spec file {file}: {ex.Message}");
                    continue;
                }

                foreach (var item in items ?? new List<TDef>())
                {
                    var id = idProperty?.GetValue(item, null)?.ToString();
                    if (!string.IsNullOrEmpty(id))
                        definitions[id] = item;
                }
            }

            return definitions;
        }
    }

    /// <summary>Definitions of TDef from the common Config folder.</summary>
    public class CommonFilesSpecProvider<TDef> : ModuleFilesSpecProvider<TDef, CommonConfigLocator> where TDef : class, ISpec
    {
        public CommonFilesSpecProvider() : base(new CommonConfigLocator())
        {
        }
    }
}

namespace PlantAnApp.Lib.ConfigFolder.Services
{
    /// <summary>The start registers it; nothing here asks it for providers.</summary>
    public class RegisteredServicesSpecsProviderResolver : ISpecsProviderResolver
    {
    }
}
