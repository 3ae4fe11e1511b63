namespace SelteRo.Common2.IoC
{
    /// <summary>
    /// Disposal of transient instances: NoTracking leaves them to the caller, TrackInOwnerScope disposes
    /// them with the scope they were resolved in.
    /// </summary>
    public enum eDisposalBehavior
    {
        Default,
        NoTracking,
        TrackInOwnerScope,
    }
}
