/*
 * Marks parameters, properties or fields for injection with an optional service key and contract
 * type. Required defaults to true, so an unresolved service throws unless Required is set false.
 */
using System;

namespace SelteRo.Common2.IoC
{
    public class IoCServiceAttribute : Attribute
    {
        public string ServiceKey { get; set; }
        public Type ContractType { get; set; }
        public bool Required { get; set; } = true;

        public IoCServiceAttribute() { }

        public IoCServiceAttribute(string serviceKey)
        {
            ServiceKey = serviceKey;
        }

        public IoCServiceAttribute(string serviceKey, Type contractType) : this(serviceKey)
        {
            ContractType = contractType;
        }
    }
}
