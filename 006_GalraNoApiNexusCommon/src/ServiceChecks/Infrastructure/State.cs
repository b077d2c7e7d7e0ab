namespace GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure
{
    /// <summary>
    /// The result of a check. A check that has not run yet is Uninitialized (the default).
    /// </summary>
    public enum State
    {
        Uninitialized = 0,
        Success,
        Warning,
        Error
    }
}
