// Stand-in for the maker's field validator definition (SelteRo.Common.Fields.Validation): the base of the validator definitions.
using PlantAnApp.Specs;

namespace SelteRo.Common.Fields.Validation
{
    [SpecFolder("Validators")]
    [System.Xml.Serialization.XmlType("ValidatorSpec")]
    public class ValidatorDefinition : ISpec
    {
        public string Id { get; set; }
        public string TypeStr { get; set; }
    }
}
