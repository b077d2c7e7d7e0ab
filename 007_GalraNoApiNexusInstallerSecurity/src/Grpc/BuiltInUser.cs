namespace GalraNo.Api.Nexus.Installer.SecurityHelper.Grpc
{
    /// <summary>
    /// Built-in accounts whose effective rights can be checked without credentials.
    /// </summary>
    public enum BuiltInUser
    {
        LocalSystem = 0,
        NetworkService = 1
    }
}
