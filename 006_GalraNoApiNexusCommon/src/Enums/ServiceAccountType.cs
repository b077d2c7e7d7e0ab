namespace GalraNo.Api.Nexus.Common.Enums
{
    /// <summary>
    /// The install pipeline's name for the stored int ServiceAccountType: the same values as
    /// AccountType, so DomainUser is the NtAccount that the account page stores.
    /// </summary>
    public enum ServiceAccountType
    {
        LocalSystem = 0,
        DomainUser = 1
    }
}
