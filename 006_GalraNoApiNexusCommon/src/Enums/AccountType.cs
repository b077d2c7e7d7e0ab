namespace GalraNo.Api.Nexus.Common.Enums
{
    /// <summary>
    /// The account kind chosen for the services, stored as the int ServiceAccountType of the
    /// service account settings. Same values as ServiceAccountType.
    /// </summary>
    public enum AccountType
    {
        LocalSystem = 0,
        NtAccount = 1
    }
}
