namespace GalraNo.Api.Nexus.Installer.SecurityHelper.Core.Native
{
    /// <summary>
    /// SID_NAME_USE: the kind of account LookupAccountName found.
    /// </summary>
    public enum AccountType
    {
        SidTypeUser = 1,
        SidTypeGroup = 2
    }
}
