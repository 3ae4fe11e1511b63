/*
 * Wraps a given DryIoc container in the InternalIoCWrapper base class.
 */
namespace SelteRo.Common2.IoC.DnnDi
{
    class ExternalForkedContainer : InternalIoCWrapper
    {
        /// <summary>
        /// The base constructor's second argument is always an empty string here.
        /// </summary>
        public ExternalForkedContainer(DryIoc.IContainer internalContainer) : base(internalContainer, string.Empty)
        {

        }
    }
}
