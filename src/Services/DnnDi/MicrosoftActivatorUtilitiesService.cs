/*
 * Creates objects with Microsoft's ActivatorUtilities, using a provider adapted from the given
 * IServiceResolver. The one-argument overload returns a registered service if there is one and
 * constructs the type otherwise; the overload with parameters always constructs a new instance,
 * filling the remaining constructor arguments from the provider.
 */
using System;
using SelteRo.Common2.Reflection;
using SelteRo.Common2.IoC;

namespace SelteRo.Common2.Services.DnnDi
{
	public class MicrosoftActivatorUtilitiesService : IActivatorService, IScopedActivatorService
	{
		IServiceProvider serviceProvider;

		public MicrosoftActivatorUtilitiesService(IServiceResolver serviceResolver)
		{
			serviceProvider = new IoC.DnnDi.Adapters.ServiceProviderAdapter(serviceResolver);
		}

		public object GetServiceOrCreateInstance(Type instanceType)
		{
			return Microsoft.Extensions.DependencyInjection.ActivatorUtilities.GetServiceOrCreateInstance(serviceProvider, instanceType);
		}

		public object GetServiceOrCreateInstance(Type instanceType, params object[] parameters)
		{
			return Microsoft.Extensions.DependencyInjection.ActivatorUtilities.CreateInstance(serviceProvider, instanceType, parameters);
		}
	}
}
