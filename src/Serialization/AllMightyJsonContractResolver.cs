/*
 * Decides, from one SerializationOptions instance, which members Json.NET writes and under what
 * JSON name, and turns enums into strings when asked. CreateProperty attaches a ShouldSerialize
 * check and a name to each member. The check reads Options each time an object is written. The
 * name is fixed when the contract is built and is used for both reading and writing.
 */
using SelteRo.Common.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Linq;
using System.Reflection;

namespace SelteRo.Common2.Serialization
{
    internal class AllMightyJsonContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// SerializationOptions.ToJsonJsonSerializerSettings assigns itself here, so the resolver
        /// and those options share one instance.
        /// </summary>
        public SerializationOptions Options { get; set; } = new SerializationOptions();

        protected override JsonProperty CreateProperty(MemberInfo memberInfo, MemberSerialization memberSerialization)
        {
            var prop = base.CreateProperty(memberInfo, memberSerialization);

            // ShouldSerialize is only consulted while writing; it has no effect when JSON is read.
            prop.ShouldSerialize = obj => IsSerializable(obj, memberInfo);

            prop.PropertyName = GetName(memberInfo);

            return prop;
        }

        private bool IsSerializable(object obj, MemberInfo memberInfo)
        {
            // Scope All returns true before any attribute is looked at.
            if (Options.Scope == SerialiationScope.All)
            {
                return true;
            }

            if (memberInfo.GetCustomAttributes(true).Any(x => x is JsonIgnoreAttribute))
            {
                return false;
            }

            var serializationAttribs = memberInfo.GetCustomAttributes(true).Where(x => x is SerializationOptionsAttribute).Cast<SerializationOptionsAttribute>();

            // In ExportImport scope a member marked InternalUseOnly is left out, even if a
            // SerializationOptions attribute names that scope.
            if (Options.Scope == SerialiationScope.ExportImport && memberInfo.GetCustomAttributes(true).FirstOrDefault(x => x is JsonSerializationContextAttribute) is JsonSerializationContextAttribute jsonSerContextAtt
                && jsonSerContextAtt.SerializationContext == eSerializationContext.InternalUseOnly)
            {
                return false;
            }

            if (!serializationAttribs.Any())
            {
                return !Options.OnlyScopedFields; // if no attrib and OnlyScopedFields is false then it's a valid serialization member
            }

            // if any of the specified attribs contain the scope we're serializing for, return true
            if (serializationAttribs.Any(x => x.Scope == SerialiationScope.All || (x.Scope == Options.Scope && x.CustomScopeName == Options.CustomScopeName)))
            {
                return true;
            }

            return false;
        }

        private string GetName(MemberInfo memberInfo)
        {
            // Only an attribute whose scope and custom name both equal the options' supplies the
            // name, so a Scope All attribute renames only when the options scope is All too.
            var att = memberInfo.GetCustomAttributes(true).Where(x => x is SerializationOptionsAttribute).Cast<SerializationOptionsAttribute>()
                .FirstOrDefault(x => x.Scope == Options.Scope && x.CustomScopeName == Options.CustomScopeName);

            string name = att?.Name ?? memberInfo.Name;


            if (Options.CamelCase)
            {
                // Only the first character is lowered, so "FileName" becomes "fileName" and "ID"
                // becomes "iD".
                name = char.ToLowerInvariant(name[0]) + name.Substring(1);
            }

            return name;
        }

        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            if (objectType.IsEnum && Options.EnumAsString)
            {
                return new Newtonsoft.Json.Converters.StringEnumConverter()
                {
                    CamelCaseText = Options.CamelCase
                };
            }
            return base.ResolveContractConverter(objectType);
        }
    }
}
