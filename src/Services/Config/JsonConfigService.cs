/*
 * Loads every TDef definition from JSON files in a common config folder and an app config folder,
 * merges them by Id and caches the result. GetConfigFiles lists files lazily and records each
 * folder and file as a dependency while it is enumerated. ReadConfigFile parses each file, drops
 * definitions whose non-portal conditions fail and trims their parameters. GetDefinitions caches
 * the merge with file and master-key dependencies, so a changed file or a cleared master key makes
 * the next call reload. Portal conditions are left to the GetDefinitions extension that takes a
 * portal id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SelteRo.Common;
using SelteRo.Common.Conditions;
using SelteRo.Common.Config;
using SelteRo.Common.ConfigFolder;
using SelteRo.Common2.Model.Contracts;
using SelteRo.Common2.Services.Caching;
using SelteRo.Common2.Services.Caching.Item;
using SelteRo.Common2.Services.Dnn;
using SelteRo.Common2.Services.IO;
using SelteRo.Common2.Services.Logging;

namespace SelteRo.Common2.Services.Config
{
    public class JsonConfigService<TDef> : ConfigServiceBase<TDef>
        where TDef : IConfigDefinition
    {
        private readonly ICacheService cacheService;
        private readonly IOService ioService;

        private readonly ILogger logger;
        private readonly string[] defaultSearchForExtensions;
        private readonly string masterCacheKey;
        private readonly string cacheKey;
        private readonly string appConfigFolder;
        private readonly string commonFolder;

        public JsonConfigService(IAppInfo appInfo, ICacheService cacheService, IOService ioService, IConfigConditionsFactory conditionsFactory,
            IGlobalsService globalsService,
            ILogger logger, string[] searchForExtensions = null)
            : base(conditionsFactory)
        {
            this.cacheService = cacheService;
            this.ioService = ioService;
            this.logger = logger;

            this.defaultSearchForExtensions = searchForExtensions ?? new[] {".json"};

            masterCacheKey = appInfo?.MasterCacheKey ?? cacheService.DnnMasterCacheKey;
            // For example, with master key "M" and TDef "My.ActionDefinition" the key is
            // "M.Config.My.ActionDefinition", so each TDef gets its own cache entry.
            cacheKey = this.masterCacheKey + ".Config." + typeof(TDef).FullName;

            // Without an app base path only the common folder is searched. The common path falls
            // back to the globals service when appInfo or its CommonPath is null.
            appConfigFolder = appInfo?.BasePath == null
                ? null
                : Path.Combine(appInfo.BasePath, "Config", GetConfigSection());
            this.commonFolder = Path.Combine(appInfo?.CommonPath ?? globalsService.CommonPath, "Config", GetConfigSection());
        }

        private string GetConfigSection()
        {
            var def = typeof(TDef);

            // A ConfigFolderAttribute on TDef names the folder directly; otherwise the name
            // convention below applies.
            var attrib = def.GetCustomAttribute<ConfigFolderAttribute>();
            if (attrib != null)
            {
                return attrib.FolderName;
            }

            var configSuffixes = new[] { "Definition", "Def" };

            // "Definition" is tried before "Def", so "ActionDefinition" and "ActionDef" both give
            // "Actions". A type matching neither makes the constructor throw.
            foreach (var configSuffix in configSuffixes)
            {
                if (def.Name.EndsWith(configSuffix, StringComparison.OrdinalIgnoreCase))
                {
                    return def.Name.Substring(0, def.Name.Length - configSuffix.Length) + "s";
                }
            }

            throw new Exception("Failed to determine the folder for the " + def.FullName +
                                " config using the default conventions.");
        }

        public override IDictionary<string, TDef> GetDefinitions(string[] searchForExtensions = null)
        {
            // The cache key does not include the extensions, so whichever call fills the cache
            // decides which files the cached result holds.
            return cacheService.GetOrCreate(cacheKey, () =>
            {
                var cacheItem = new CacheItem<Dictionary<string, TDef>>();

                var fileDeps = new List<string>();
                // Files are read common-then-app, so with group.Last below an app file wins over a
                // common file with the same Id.
                var configFiles = GetConfigFiles(fileDeps, eCommonConfigLoadOrder.First, searchForExtensions);

                var cfgDefs = configFiles.SelectMany(ReadConfigFile)
                    .GroupBy(kvp => kvp.Key);

                var definitions = new Dictionary<string, TDef>(StringComparer.OrdinalIgnoreCase);
                foreach (var group in cfgDefs)
                {
                    // Same-case duplicates fall into one group and the last one is kept without a
                    // log. This branch runs only for Ids that differ just in case, such as "Save"
                    // then "save". The later group is logged, listing only its own files, and
                    // dropped.
                    if (!definitions.ContainsKey(group.Key))
                    {
                        definitions.Add(group.Key, group.Last().Value);
                    }
                    else
                    {
                        logger.Error($"Multiple actions with Id {group.Key} found in the files: {string.Join(", ", group.Select(x => x.Value.FilePath).ToList())}");
                    }
                }

                cacheItem.Item = definitions;

                // fileDeps is filled while the loop above enumerates the lazy file list, so the
                // dependency has to be built after that loop.
                cacheItem.Deps = new CacheDependency(fileDeps.ToArray(),
                    new[] { masterCacheKey });

                return cacheItem;
            });
        }

        public override string GetCacheKey()
        {
            return cacheKey;
        }

        public override void ClearCache()
        {
            cacheService.ClearItem(cacheKey);
        }

        private IEnumerable<string> GetConfigFiles(List<string> fileDeps, eCommonConfigLoadOrder includeCommon, string[] searchForExtensions = null)
        {
            // Extensions match case-insensitively by suffix, so ".json" matches "a.JSON" but not
            // "a.json.config".
            searchForExtensions = searchForExtensions ?? defaultSearchForExtensions;

            var pathItems = new List<string>();

            if (includeCommon== eCommonConfigLoadOrder.First && commonFolder!=null)
            {
                pathItems.Add(commonFolder);
            }

            if (appConfigFolder != null)
            {
                pathItems.Add(appConfigFolder);
            }

            if (includeCommon == eCommonConfigLoadOrder.Last && commonFolder != null)
            {
                pathItems.Add(commonFolder);
            }

            foreach (var configPath in pathItems)
            {
                if (string.IsNullOrEmpty(configPath) || !Directory.Exists(configPath))
                {
                    continue;
                }

                // The folder itself is recorded as a dependency next to its files; only files at
                // its top level are listed.
                fileDeps.Add(configPath);

                var files = Directory.GetFiles(configPath)
                    .Where(file => searchForExtensions.Any(ext => file.EndsWith(ext, StringComparison.OrdinalIgnoreCase)));

                foreach (var file in files)
                {
                    if (!fileDeps.Contains(file))
                    {
                        fileDeps.Add(file);
                    }

                    yield return file;
                }
            }
        }

        private IEnumerable<KeyValuePair<string, TDef>> ReadConfigFile(string configFile)
        {
            // ToList runs the parsing and filtering here, inside the try.
            try
            {
                return ReadJsonConfig(configFile).ToList();
            }
            catch (Exception ex)
            {
                // A file that cannot be read or parsed is logged and contributes no definitions;
                // the other files still load.
                logger.Error($"Failed to read config file {configFile}", ex);
            }

            return Enumerable.Empty<KeyValuePair<string, TDef>>();
        }

        private IEnumerable<KeyValuePair<string, TDef>> ReadJsonConfig(string confFile)
        {
            var defs = JsonUtil.DeserializeObject<List<TDef>>(ioService.ReadAllText(confFile), new DeserializationOptions()
            {
                ObjectToSettingsDictionary = true,
                ObjectToArray = true
            });

            foreach (var def in defs)
            {
                // FilePath records the source file, which the duplicate-Id log in GetDefinitions
                // prints.
                def.FilePath = confFile;

                if (def is IConditionedDefinition conditionedDefinition && !EvaluateConditions(conditionedDefinition.Conditions))
                {
                    continue;
                }

                if (def is IParametrizedDefinition parametrizedDefinition)
                {
                    FilterDefinitionParameters(parametrizedDefinition);
                }

                yield return new KeyValuePair<string, TDef>(def.Id, def);
            }
        }

        private bool EvaluateConditions(IList<ConditionDefinition> conditions)
        {
            if (conditions == null)
            {
                return true;
            }

            // Portal-bound conditions are skipped here and checked per portal by the extension
            // method; an empty or all-portal list passes.
            return conditions.Where(c => !c.RequiresPortal).All(condition =>
            {
                var evaluator = conditionsFactory.GetEvaluator(condition);
                return evaluator.Evaluate();
            });
        }

        private void FilterDefinitionParameters(IParametrizedDefinition parametrizedDef)
        {
            if (parametrizedDef.Parameters == null)
            {
                return;
            }

            // Iterates over a copy so that parameters can be removed from the original list inside
            // the loop.
            foreach (var param in new List<ParameterDefinition>(parametrizedDef.Parameters))
            {
                if (!EvaluateConditions(param.Conditions))
                {
                    parametrizedDef.Parameters.Remove(param);
                }
            }
        }
    }
}
