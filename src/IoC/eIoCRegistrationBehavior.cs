namespace SelteRo.Common2.IoC
{
    /// <summary>
    /// What a registration does when the service is already registered. NotSet (a definition naming
    /// none) acts as Keep.
    /// </summary>
    public enum eIoCRegistrationBehavior
    {
        NotSet,
        Throw,
        Replace,
        AppendNewImplementation,
        AppendNotKeyed,
        Keep,
    }
}
