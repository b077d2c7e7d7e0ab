/*
 * Supplies fixed endpoint, host and path values for the development environment through read-only
 * properties. CurrentEnvironment selects it when the configured environment name equals its
 * Environment value.
 */
namespace GalraNo.Api.Nexus.Common.Environments
{
  public class Development: IEnvironment
  {
    public string StagingTypeEnvironment => "https://router.dev.platform.example";
    public string ReleaseTypeUrl => "https://releases.vendor.example/apidev";
    public string PlsrUrl => "net.tcp://plsr.apidev.vendor.example";
    public string PlsrActivationServicesUrl => "net.tcp://plsr.apidev.vendor.example:11000/PLSRActivationService";
    public string PlsrHostServicesUrl => "net.tcp://plsr.apidev.vendor.example:11000/PLSRHostServices";
    public string CanonicalUri => "/apidev/product-updates";
    /// <summary>
    /// Taken from the runtime type name, so this yields "Development" here, or a subclass's own
    /// name if the class were extended. CurrentEnvironment matches the config setting against this
    /// exact text.
    /// </summary>
    public string Environment => GetType().Name;
    public string Identity => "apidev.vendor.example";
    public string AdminServiceUrl => "https://mgmt.dev.platform.example/";
    public string RelayHostUrl => "relayhost.dev.platform.example";
    public string SmartStyleUrl => "https://cag-test.platform.example/ehr/dev/fhir-api";
    public string FhirServerAddress => "https://cag-test.platform.example";
    public string EnterpriseApiBaseUrl => "https://cag-test.platform.example";
  }
}
