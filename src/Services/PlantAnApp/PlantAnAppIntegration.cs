/*
 * Bridges this assembly to PlantAnApp configuration services that it reaches only by name. Types
 * are looked up with Type.GetType, services are resolved from an IServiceResolver, and each public
 * query runs a delegate compiled once from an expression tree. The constructor chooses the
 * resolver and wraps each builder in a Lazy, so no lookup happens before first use. The builders
 * call helpers that find a method on the features or permissions service and return a call
 * expression, or null. When a type, method or service is missing, a fallback delegate returning
 * false, -1 or an empty collection is cached instead.
 */
using SelteRo.Common2.Model.ElveZa;
using DotNetNuke.Entities.Users;
using SelteRo.Common2.IoC;
using SelteRo.Common2.Services.Logging;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SelteRo.Common2.Services.PlantAnApp
{
    /// <summary>
    /// Main integration point for PlantAnApp.
    /// </summary>
    /// <remarks>
    /// All calls to the PlantAnApp configuration libraries are made through reflective calls in this class to avoid
    /// circular dependencies between these libraries and this assembly.
    /// In an effort to limit the overhead of these reflective calls, the first time a call is made for a given PlantAnApp
    /// interface the implementation is resolved and a delegate to make subsequent calls is created and cached on this
    /// instance. All reflective invocations are thus only made once, per instance.
    /// </remarks>
    public class PlantAnAppIntegration : IPlantAnAppIntegration
    {
        /// <summary>
        /// Key under which the constructor asks the injected resolver for a nested
        /// IServiceResolver. When that call returns non-null, the nested resolver is used by all
        /// six delegate builders.
        /// </summary>
        private const string AppRootContainerKey = "AppContainer_PAACONF";

        /// <summary>
        /// Only isPlantAnApp holds a plain value. The other Lazy fields hold compiled delegates,
        /// which are built on the first Value read and then invoked on every call.
        /// </summary>
        private readonly Lazy<bool> isPlantAnApp;
        private readonly Lazy<Func<UserInfo, bool>> canAdmin;
        private readonly Lazy<Func<bool>> isSsoEnabled;
        private readonly Lazy<Func<bool>> isSelfReg;
        private readonly Lazy<Func<int>> getResetPasswordTabId;
        private readonly Lazy<Func<int, bool>> isAssignedPortalId;
        private readonly Lazy<Func<string, FeaturePermissionsCollection>> getFeaturePermissions;
        private readonly ILogger logger;

        /// <param name="serviceResolver">Current service resolver.</param>
        /// <param name="logger">Main logger.</param>
        public PlantAnAppIntegration(
            IServiceResolver serviceResolver,
            ILogger logger)
        {
            // This result may be null. Each builder below falls back to the injected
            // serviceResolver through ??, so resolution is still attempted when no app-root
            // container exists.
            var appRootServiceResolver = serviceResolver.Resolve<IServiceResolver, string>(AppRootContainerKey, true);

            // These Lazy instances use the default thread-safe mode, so concurrent first calls
            // build each delegate once. An exception thrown while building is cached and rethrown
            // on every later Value read.
            isPlantAnApp = new Lazy<bool>(ReflectIsPap);

            isSelfReg = new Lazy<Func<bool>>(() => GetCompiled_IsSelfReg(appRootServiceResolver ?? serviceResolver));
            canAdmin = new Lazy<Func<UserInfo, bool>>(() => GetCompiled_CanAdmin(appRootServiceResolver ?? serviceResolver));
            isSsoEnabled = new Lazy<Func<bool>>(() => GetCompiled_IsSsoEnabled(appRootServiceResolver ?? serviceResolver));
            getResetPasswordTabId = new Lazy<Func<int>>(() => GetCompiled_GetResetPasswordTabId(appRootServiceResolver ?? serviceResolver));
            isAssignedPortalId = new Lazy<Func<int, bool>>(() => GetCompiled_IsAssignedPortalId(appRootServiceResolver ?? serviceResolver));
            getFeaturePermissions = new Lazy<Func<string, FeaturePermissionsCollection>>(() => GetCompiled_GetFeaturePermissions(appRootServiceResolver ?? serviceResolver));
            // logger is assigned after the Lazy instances are created. That order is harmless,
            // because builders read logger only when they run, which is after construction
            // completes.
            this.logger = logger;
        }

        /// <inheritdoc />
        public bool CanAdmin(UserInfo userInfo)
        {
            // The first call resolves and compiles the delegate. For example, without the
            // configuration assembly the cached delegate is _ => false, and every user is refused.
            return canAdmin.Value(userInfo);
        }

        /// <inheritdoc />
        public bool IsSelfRegDeployment()
        {
            return isSelfReg.Value();
        }

        /// <summary>
        /// feature is passed unchanged to the compiled permissions call. When that call could not
        /// be built, the result is FeaturePermissionsCollection.Empty.
        /// </summary>
        public FeaturePermissionsCollection GetFeaturePermissions(string feature)
        {
            return getFeaturePermissions.Value(feature);
        }

        /// <inheritdoc />
        public bool IsSsoEnabled()
        {
            return isSsoEnabled.Value();
        }

        /// <inheritdoc />
        public bool IsPlantAnAppSite()
        {
            // Unlike the other queries, this only checks whether the configuration type can be
            // loaded. It resolves no service.
            return isPlantAnApp.Value;
        }

        /// <inheritdoc />
        public int GetResetPasswordTabId()
        {
            return getResetPasswordTabId.Value();
        }

        /// <inheritdoc />
        public bool IsAssignedPortalId(int portalId)
        {
            return isAssignedPortalId.Value(portalId);
        }

        /// <summary>
        /// Type.GetType with an assembly-qualified name returns null when the type is not found, so
        /// the result reflects whether the PlantAnApp.Configuration assembly and this type are
        /// loadable.
        /// </summary>
        private static bool ReflectIsPap()
        {
            // Use a known assembly as a proxy for the PAP environment. We can't use referential restrictions because of circular dependencies.
            var configTypeName = "PlantAnApp.Configuration.App, PlantAnApp.Configuration";
            var configType = Type.GetType(configTypeName);
            return configType != null;
        }

        /// <summary>
        /// Builds CanAdmin directly rather than through GetApplicationPermissionsMethodCall, but
        /// follows the same steps. It finds the type, finds the CanAdmin(UserInfo) overload,
        /// resolves the service, and compiles a call bound to that instance.
        /// </summary>
        private Func<UserInfo, bool> GetCompiled_CanAdmin(IServiceResolver serviceResolver)
        {
            var typeName = "PlantAnApp.Configuration.Services.Application.IApplicationPermissionsService, PlantAnApp.Configuration";
            var type = Type.GetType(typeName);

            if (type == null)
            {
                // typeName.Split(',')[1].Trim() takes the assembly part of the qualified name,
                // here PlantAnApp.Configuration, to name the DLL in the log message.
                logger.Debug($"[{nameof(PlantAnAppIntegration)}] Type for IApplicationPermissionsService was not found. Check {typeName.Split(',')[1].Trim()}.dll.");
                return _ => false;
            }

            var methodInfo = type.GetMethod("CanAdmin", new[] { typeof(UserInfo) });
            if (methodInfo == null)
            {
                logger.Debug($"[{nameof(PlantAnAppIntegration)}] Method CanAdmin was not found in IApplicationPermissionsService interface. Check {typeName.Split(',')[1].Trim()}.dll.");
                return _ => false;
            }

            // A missing service is logged as an error, while a missing type or method is only
            // logged at debug level.
            var service = serviceResolver.Resolve(type, true);

            if (service == null)
            {
                logger.Error($"[{nameof(PlantAnAppIntegration)}] Could not resolve service IApplicationPermissionsService from container.");
                return _ => false;
            }

            // Expression.Constant captures the resolved service. The compiled delegate therefore
            // calls that single instance for the lifetime of this object, and the service is never
            // resolved again.
            var instance = Expression.Constant(service);
            var parameter = Expression.Parameter(typeof(UserInfo), "user");
            var body = Expression.Call(instance, methodInfo, parameter);
            // The method must return bool. Otherwise Lambda<Func<UserInfo, bool>> throws while the
            // delegate is built, and Lazy caches that exception.
            return Expression.Lambda<Func<UserInfo, bool>>(body, "CanAdmin", new[] { parameter }).Compile();
        }

        private Func<string, FeaturePermissionsCollection> GetCompiled_GetFeaturePermissions(IServiceResolver serviceResolver)
        {
            // The helper creates one string parameter from the type list and returns it through
            // parameters. That array becomes the lambda's parameter list.
            var body = GetApplicationPermissionsMethodCall(serviceResolver, "GetFeaturePermissions", new[] { typeof(string) }, out var parameters);

            if (body == null)
            {
                return _ => FeaturePermissionsCollection.Empty;
            }

            return Expression.Lambda<Func<string, FeaturePermissionsCollection>>(body, "GetFeaturePermissions", parameters).Compile();
        }

        private Func<bool> GetCompiled_IsSsoEnabled(IServiceResolver serviceResolver)
        {
            // nameof(IsSsoEnabled) yields "IsSsoEnabled", so the features service method must
            // share this class's method name.
            var body = GetApplicationFeatureMethodCall(serviceResolver, nameof(IsSsoEnabled));

            if (body == null)
            {
                return () => false;
            }

            return Expression.Lambda<Func<bool>>(body, nameof(IsSsoEnabled), Array.Empty<ParameterExpression>()).Compile();
        }

        /// <summary>
        /// No service method named IsSelfReg is looked up. Instead, GetDeploymentType is read and
        /// compared with 1.
        /// </summary>
        private Func<bool> GetCompiled_IsSelfReg(IServiceResolver serviceResolver)
        {
            var body = GetApplicationFeatureMethodCall(serviceResolver, "GetDeploymentType");

            if (body == null)
            {
                return () => false;
            }

            // Convert lets GetDeploymentType return an enum or any other type convertible to int.
            // A result whose int value is 1 yields true; 0 or 2 yields false.
            var expression = Expression.Equal(
                Expression.Constant(1, typeof(int)),
                Expression.Convert(body, typeof(int)));

            return Expression.Lambda<Func<bool>>(expression, "GetDeploymentType", Array.Empty<ParameterExpression>()).Compile();
        }

        private Func<int> GetCompiled_GetResetPasswordTabId(IServiceResolver serviceResolver)
        {
            var body = GetApplicationFeatureMethodCall(serviceResolver, nameof(GetResetPasswordTabId));

            if (body == null)
            {
                // -1 is what callers receive whenever the features service or its method is
                // unavailable.
                return () => -1;
            }

            return Expression.Lambda<Func<int>>(body, nameof(GetResetPasswordTabId), Array.Empty<ParameterExpression>()).Compile();
        }

        private Func<int, bool> GetCompiled_IsAssignedPortalId(IServiceResolver serviceResolver)
        {
            // typeof(int) makes the helper create one int parameter, which matches the Func<int,
            // bool> built below.
            var body = GetApplicationFeatureMethodCall(serviceResolver, nameof(IsAssignedPortalId), out var parameters,
                typeof(int));

            if (body == null)
            {
                return _ => false;
            }

            return Expression.Lambda<Func<int, bool>>(body, nameof(IsAssignedPortalId), parameters).Compile();
        }

        private MethodCallExpression GetApplicationFeatureMethodCall(IServiceResolver serviceResolver, string featureMethodName)
        {
            // No parameter types are passed, so the array is empty. The looked-up method must then
            // take no arguments, or Expression.Call throws.
            return GetApplicationFeatureMethodCall(serviceResolver, featureMethodName, out var _);
        }

        private MethodCallExpression GetApplicationFeatureMethodCall(IServiceResolver serviceResolver, string featureMethodName, out ParameterExpression[] parameterExpressions, params Type[] parameterTypes)
        {
            // The features interface is looked up in the Configuration.Models assembly, not in
            // PlantAnApp.Configuration like the permissions interface.
            var typeName = "PlantAnApp.Configuration.Abstractions.Services.Application.IApplicationFeaturesService, Configuration.Models";
            var type = Type.GetType(typeName);

            if (type == null)
            {
                logger.Debug($"[{nameof(PlantAnAppIntegration)}] Type for IApplicationFeaturesService was not found. Check {typeName.Split(',')[1].Trim()}.dll.");
                parameterExpressions = null;
                return null;
            }

            // The lookup is by name only, so featureMethodName must identify a single method.
            // parameterTypes are used only to build parameters, and Expression.Call throws if
            // their count or types do not match the method found.
            var methodInfo = type.GetMethod(featureMethodName);
            if (methodInfo == null)
            {
                logger.Debug($"[{nameof(PlantAnAppIntegration)}] Method {featureMethodName} was not found in IApplicationFeaturesService interface. Check {typeName.Split(',')[1].Trim()}.dll.");
                parameterExpressions = null;
                return null;
            }

            var service = serviceResolver.Resolve(type, true);
            if (service == null)
            {
                logger.Error($"[{nameof(PlantAnAppIntegration)}] Could not resolve service IApplicationFeaturesService from container.");
                parameterExpressions = null;
                return null;
            }

            var instance = Expression.Constant(service);
            // Each parameter is named after its type, so an int parameter is named Int32.
            // Expression parameter names do not change how the compiled delegate behaves.
            parameterExpressions = parameterTypes.Select(p => Expression.Parameter(p, p.Name)).ToArray();
            return Expression.Call(instance, methodInfo, parameterExpressions);
        }

        /// <summary>
        /// Unlike the features helper, this one passes parameterTypes to GetMethod, so overloads
        /// are told apart by signature and a mismatch produces null rather than a later failure.
        /// </summary>
        private MethodCallExpression GetApplicationPermissionsMethodCall(IServiceResolver serviceResolver,
                                                                         string methodName, Type[] parameterTypes, out ParameterExpression[] parameterExpressions)
        {
            var typeName = "PlantAnApp.Configuration.Services.Application.IApplicationPermissionsService, PlantAnApp.Configuration";
            var type = Type.GetType(typeName);

            if (type == null)
            {
                logger.Debug($"[{nameof(PlantAnAppIntegration)}] Type for IApplicationPermissionsService was not found. Check {typeName.Split(',')[1].Trim()}.dll.");
                parameterExpressions = null;
                return null;
            }

            var methodInfo = type.GetMethod(methodName, parameterTypes);
            if (methodInfo == null)
            {
                logger.Debug($"[{nameof(PlantAnAppIntegration)}] Method {methodName} was not found in IApplicationPermissionsService interface. Check {typeName.Split(',')[1].Trim()}.dll.");
                parameterExpressions = null;
                return null;
            }

            var service = serviceResolver.Resolve(type, true);

            if (service == null)
            {
                logger.Error($"[{nameof(PlantAnAppIntegration)}] Could not resolve service IApplicationPermissionsService from container.");
                parameterExpressions = null;
                return null;
            }

            var instance = Expression.Constant(service);
            parameterExpressions = parameterTypes.Select(p => Expression.Parameter(p, p.Name)).ToArray();
            return Expression.Call(instance, methodInfo, parameterExpressions);
        }
    }
}
