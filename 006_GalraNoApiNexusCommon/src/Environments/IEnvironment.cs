/*
 * One deployment environment: its name (Environment, which the main window's picker matches
 * case-insensitively) and its service endpoints, from identity and admin service to relay, FHIR
 * server and enterprise API.
 */
namespace GalraNo.Api.Nexus.Common.Environments
{
    public interface IEnvironment
    {
        string StagingTypeEnvironment { get; }
        string ReleaseTypeUrl { get; }
        string PlsrUrl { get; }
        string PlsrActivationServicesUrl { get; }
        string PlsrHostServicesUrl { get; }
        string CanonicalUri { get; }
        string Environment { get; }
        string Identity { get; }
        string AdminServiceUrl { get; }
        string RelayHostUrl { get; }
        string SmartStyleUrl { get; }
        string FhirServerAddress { get; }
        string EnterpriseApiBaseUrl { get; }
    }
}
