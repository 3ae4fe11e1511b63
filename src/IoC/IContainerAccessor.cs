namespace SelteRo.Common2.IoC
{
    /// <summary>
    /// Gives the DryIoc container behind a wrapper, for registrations the abstract contracts do not cover.
    /// </summary>
    public interface IContainerAccessor
    {
        DryIoc.IContainer GetInternalContainer();
    }
}
