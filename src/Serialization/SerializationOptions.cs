/*
 * Holds the switches for JSON output and turns them into Json.NET settings.
 * ToJsonJsonSerializerSettings wires in AllMightyJsonContractResolver, which keeps a reference to
 * these options. DeserializationOptions extends the settings for reading with an extra
 * ObjectConverter and an optional resolver of its own. The attribute at the end lets one property
 * carry a different name or inclusion per scope.
 */
using SelteRo.Common;
using SelteRo.Common.Json;
using SelteRo.Common2.Serialization.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;

namespace SelteRo.Common2.Serialization
{
    public class SerializationOptions
    {
        public bool CamelCase { get; set; }

        public bool Indent { get; set; }

        public bool EnumAsString { get; set; } = true;

        public bool IgnoreNullValues { get; set; }

        public SerialiationScope Scope { get; set; }

        public string CustomScopeName { get; set; }

        public bool OnlyScopedFields { get; set; }

        public virtual JsonSerializerSettings ToJsonJsonSerializerSettings()
        {
            return new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ContractResolver = new AllMightyJsonContractResolver() { Options = this },
                Formatting = Indent ? Formatting.Indented : Formatting.None,
                NullValueHandling = IgnoreNullValues ? NullValueHandling.Ignore : NullValueHandling.Include,
                Converters =
                {
                    new Newtonsoft.Json.Converters.VersionConverter()
                }
            };
        }
    }

    public class DeserializationOptions : SerializationOptions
    {
        public bool ObjectToSettingsDictionary { get; set; }

        public bool ObjectToArray { get; set; }

        public IContractResolver ContractResolver { get; set; }

        public override JsonSerializerSettings ToJsonJsonSerializerSettings()
        {
            var settings = base.ToJsonJsonSerializerSettings();

            settings.Converters = settings.Converters ?? new List<JsonConverter>();

            // Only CamelCase, ObjectToArray, ObjectToSettingsDictionary and ContractResolver are
            // handed to the ObjectConverter's own options.
            settings.Converters.Add(new ObjectConverter()
            {
                Options = new SelteRo.Common.DeserializationOptions()
                {
                    CamelCase = this.CamelCase,
                    ObjectToArray = this.ObjectToArray,
                    ObjectToSettingsDictionary = this.ObjectToSettingsDictionary,
                    ContractResolver = this.ContractResolver
                }
            });

            // A resolver set here replaces AllMightyJsonContractResolver. Scope, OnlyScopedFields,
            // member renaming and EnumAsString are then no longer applied through it.
            if (this.ContractResolver != null)
            {
                settings.ContractResolver = this.ContractResolver;
            }

            return settings;
        }
    }

    /// <summary>
    /// AllowMultiple lets one property carry one attribute per scope, each with its own Name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
    public class SerializationOptionsAttribute : Attribute
    {
        public string Name { get; set; }
        public SerialiationScope Scope { get; set; }
        public string CustomScopeName { get; set; }
    }
}
