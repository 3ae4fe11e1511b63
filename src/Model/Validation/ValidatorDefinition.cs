/*
 * Exposes the shared validator definition as a config definition stored in the Validators folder,
 * adding a settable file path.
 */
using System.Xml.Serialization;
using SelteRo.Common2.Model.Contracts;
using Newtonsoft.Json;
using System.Web.Script.Serialization;

namespace SelteRo.Common2.Model.Validation
{
    [ConfigFolder("Validators")]
    public class ValidatorDefinition : Common.Fields.Validation.ValidatorDefinition, IConfigDefinition
    {
        public string FilePath { get; set; }

        /// <summary>
        /// These explicit implementations forward the interface's Id and TypeStr to the base class
        /// members of the same names.
        /// </summary>
        string IConfigDefinition.Id => Id;
        string IConfigDefinition.TypeStr => TypeStr;
    }
}
