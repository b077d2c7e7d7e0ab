namespace GalraNo.Api.Nexus.ServiceManager.Model
{
    /// <summary>
    /// Error body of the admin service's service-account validation.
    /// </summary>
    public class EnterpriseApiServiceAccountResult
    {
        public string ErrorMessage { get; set; }
    }
}
