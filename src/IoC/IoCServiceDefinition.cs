/*
 * Holds one service registration as a spec record: service and implementation type names, key,
 * container, duplicate policy and reuse. It also maps the reuse enum to DryIoc reuse objects.
 */
using SelteRo.DryIoc;
using PlantAnApp.Specs;

namespace SelteRo.Common2.IoC
{
    [SpecFolder("IoCServices")]
    public class IoCServiceDefinition : ISpecWithImplementation
    {
        public string Id { get; set; }
        public string ServiceType { get; set; }
        public string ImplementationType { get; set; }
        public string TypeStr => ImplementationType;
        public string ServiceKey { get; set; }

        public string ContainerName { get; set; }

        public eIoCRegistrationBehavior RegistrationBehavior { get; set; }

        public eIoCServiceReuse Reuse { get; set; }

        /// <summary>
        /// A shallow copy, in which all members are strings or enums.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    public static class IoCServiceDefinitionExtensions
    {
        public static IReuse ToReuse(this eIoCServiceReuse reuse)
        {
            switch(reuse)
            {
                case eIoCServiceReuse.Singleton:
                    return DryIoc.Reuse.Singleton;
                case eIoCServiceReuse.InRequestScope:
                    return DryIoc.Reuse.InWebRequest;
                case eIoCServiceReuse.Transient:
                    return DryIoc.Reuse.Transient;
                // An unrecognised reuse value yields null rather than throwing, leaving the reuse
                // choice to whatever consumes the result.
                default:
                    return null;
            }
        }
    }
}
