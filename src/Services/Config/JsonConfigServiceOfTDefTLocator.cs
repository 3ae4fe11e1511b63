/*
 * Rebuilds the definitions from disk on every GetDefinitions call and keeps no cache. The locator
 * turns the attribute's folder name into a path, the IO service lists and reads the files, and the
 * logger receives per-file failures. Files are handled in case-insensitive name order, so the file
 * sorting later decides which definition an Id keeps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PlantAnApp.Specs;
using SelteRo.Common;
using SelteRo.Common2.Services.IO;
using SelteRo.Common2.Services.Logging;

namespace SelteRo.Common2.Services.Config
{
    /// <summary>
    /// Loads the definitions of TDef from the ".json" files of the folder named by TDef's
    /// SpecFolderAttribute, in the place TLocator gives (for CommonConfigLocator
    /// "&lt;CommonPath&gt;\Config\&lt;folder&gt;"), keyed case-insensitively by Id. A file that fails
    /// to read is logged and skipped; an Id read again replaces the earlier definition.
    /// </summary>
    public class JsonConfigService<TDef, TLocator> : ISpecsService<TDef, TLocator>
        where TDef : class, ISpec
        where TLocator : ISpecsLocator
    {
        private readonly TLocator locator;
        private readonly IOService ioService;
        private readonly ILogger logger;

        public JsonConfigService(TLocator locator, IOService ioService, ILogger logger)
        {
            this.locator = locator;
            this.ioService = ioService;
            this.logger = logger;
        }

        public IDictionary<string, TDef> GetDefinitions()
        {
            var definitions = new Dictionary<string, TDef>(StringComparer.OrdinalIgnoreCase);

            // Inherited attributes count too; a TDef without the attribute throws, unlike a
            // missing folder.
            var specFolder = typeof(TDef).GetCustomAttribute<SpecFolderAttribute>(true)
                ?? throw new Exception("The " + typeof(TDef).FullName + " config names no SpecFolder.");
            var folder = locator.GetFolder(specFolder.Folder);
            // A missing folder yields an empty dictionary rather than an error.
            if (!ioService.FolderExists(folder))
            {
                return definitions;
            }

            var files = ioService.GetFiles(folder, file => file.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                .OrderBy(file => file, StringComparer.OrdinalIgnoreCase);
            foreach (var file in files)
            {
                List<TDef> defs;
                try
                {
                    // Each file is deserialized as a list of TDef; any exception from reading or
                    // parsing skips only that file.
                    defs = JsonUtil.DeserializeObject<List<TDef>>(ioService.ReadAllText(file), new DeserializationOptions()
                    {
                        ObjectToSettingsDictionary = true,
                        ObjectToArray = true
                    });
                }
                catch (Exception ex)
                {
                    logger.Error($"Failed to read config file {file}", ex);
                    continue;
                }

                // A file that deserializes to null adds nothing.
                foreach (var def in defs ?? new List<TDef>())
                {
                    // The Id comes from ISpecWithImplementation when that gives one, otherwise
                    // from a public Id property by reflection; a missing or non-string Id gives
                    // null, and the definition is dropped.
                    var id = (def as ISpecWithImplementation)?.Id ?? typeof(TDef).GetProperty("Id")?.GetValue(def, null) as string;
                    if (!string.IsNullOrEmpty(id))
                    {
                        // Keys ignore case, so "Foo" then "foo" keeps the second definition.
                        definitions[id] = def;
                    }
                }
            }

            return definitions;
        }
    }
}
