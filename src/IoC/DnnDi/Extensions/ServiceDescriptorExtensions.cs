using Microsoft.Extensions.DependencyInjection;
using System;

namespace SelteRo.Common2.IoC.DnnDi.Extensions
{
    public static class ServiceDescriptorExtensions
    {
        /// <summary>
        /// Helper class used to extract from the service descriptor the implementation type.
        /// </summary>
        /// <param name="descriptor"></param>
        /// <returns>Returns the implementation type regardless of whether it is by implementation type, implementation instance. or by implementation type factory method.</returns>
        public static Type GetImplementationType(this ServiceDescriptor descriptor)
        {
            // Checked in order: explicit type, then instance runtime type, then factory. Null if
            // none is set.
            if (descriptor.ImplementationType != null)
            {
                return descriptor.ImplementationType;
            }
            else if (descriptor.ImplementationInstance != null)
            {
                return descriptor.ImplementationInstance.GetType();
            }
            else if (descriptor.ImplementationFactory != null)
            {
                // Index 1 is the factory delegate's return type argument. Index 0 is its
                // IServiceProvider parameter.
                return descriptor.ImplementationFactory.GetType().GenericTypeArguments[1];
            }
            return null;
        }
    }
}
