/*
 * Contracts for configuration entries: each has an id and a type string, plus either a file path
 * or an implementation object.
 */
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelteRo.Common2.Model.Contracts
{
    public interface IConfigDefinition
    {
        string Id { get; }

        string TypeStr { get; }

        /// <summary>
        /// The file path is left out of Newtonsoft, JavaScriptSerializer and XmlSerializer output,
        /// so none of the three writes it into serialized config.
        /// </summary>
        [JsonIgnore]
        [ScriptIgnore]
        [XmlIgnore]
        string FilePath { get; set; }
    }

    public interface IConfigEntryDefinition<T>
    {
        string Id { get; }
        string TypeStr { get; }
        T Implementation { get; }
    }
}
