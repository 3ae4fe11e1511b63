namespace SelteRo.Common2.IoC
{
    /// <summary>
    /// Lifetime of a registered service. NoReuse is a transient whose disposable instances are tracked.
    /// </summary>
    public enum eIoCServiceReuse
    {
        Transient,
        Singleton,
        InRequestScope,
        NoReuse,
    }
}
