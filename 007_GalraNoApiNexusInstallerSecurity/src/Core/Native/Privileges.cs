namespace GalraNo.Api.Nexus.Installer.SecurityHelper.Core.Native
{
    /// <summary>
    /// LSA account right names.
    /// </summary>
    public static class Privileges
    {
        public const string SeServiceLogonRight = "SeServiceLogonRight";
    }
}
