/*
 * Hands Web API a NakedBodyParameterBinding for a parameter marked with this attribute, or for
 * parameters of a class type that carries it; a null parameter descriptor is refused.
 */
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;

namespace SelteRo.Common2.Api.WebApi
{
    /// <summary>Attribute to specify naked body binding.</summary>
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public sealed class NakedBodyAttribute : ParameterBindingAttribute
    {
        /// <inheritdoc />
        public override HttpParameterBinding GetBinding(HttpParameterDescriptor parameter)
        {
            // Throws ArgumentException rather than ArgumentNullException, so callers catching by
            // exception type must expect the broader one.
            if (parameter == null)
                throw new System.ArgumentException("Invalid parameter");

            return new NakedBodyParameterBinding(parameter);
        }
    }
}
