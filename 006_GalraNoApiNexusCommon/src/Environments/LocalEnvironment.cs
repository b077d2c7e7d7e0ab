/*
 * Supplies fixed endpoints for running against services on the local machine, mixed with shared
 * test endpoints for the FHIR and enterprise API values. Nothing is read from configuration at run
 * time.
 */
using System.Configuration;
using System.Net.Http;

namespace GalraNo.Api.Nexus.Common.Environments
{
    /// <summary>
    /// The Configuration properties for Local Environment
    /// </summary>
    public class LocalEnvironment : IEnvironment
    {
        public string StagingTypeEnvironment => "http://localhost:5051";
        public string ReleaseTypeUrl => "https://nexus.api.vendor.example/api";
        public string PlsrUrl => "net.tcp://localhost";
        public string PlsrActivationServicesUrl => "net.tcp://localhost:11000/PLSRActivationService";
        public string PlsrHostServicesUrl => "net.tcp://localhost:11000/PLSRHostServices";
        public string CanonicalUri => "/api/product-updates";
        /// <summary>
        /// Returns the runtime type name, LocalEnvironment here, so a subclass would report its own
        /// name.
        /// </summary>
        public string Environment => this.GetType().Name;
        public string Identity => "GalraNo Relay Host";
        public string AdminServiceUrl => "http://localhost:81/mgmt/";
        public string RelayHostUrl { get;}
        public string SmartStyleUrl => "https://cag-test.vendorcloud.example/ehr/dev/fhir-api";
        public string FhirServerAddress => "https://cag-test.vendorcloud.example";
        public string EnterpriseApiBaseUrl => "https://cag-test.vendorcloud.example";
    }
}
