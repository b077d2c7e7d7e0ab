/*
 * Staging values for IEnvironment, all constants. Both PLSR service addresses use PlsrUrl's host
 * on port 11000 and differ only in the service path.
 */
using System.Configuration;

namespace GalraNo.Api.Nexus.Common.Environments
{
    /// <summary>
    /// The Configuration properties for Staging
    /// </summary>
    public class Staging : IEnvironment
    {
        public string StagingTypeEnvironment => "https://router-qa.dev.gwapi.vendorcloud.example";
        /// <summary>
        /// Ends in apistaging, and CanonicalUri repeats that segment.
        /// </summary>
        public string ReleaseTypeUrl => "https://nexus.api.vendor.example/apistaging";
        public string PlsrUrl => "net.tcp://staging-plsr.apidev.vendor.example";
        public string PlsrActivationServicesUrl => "net.tcp://staging-plsr.apidev.vendor.example:11000/PLSRActivationService";
        public string PlsrHostServicesUrl => "net.tcp://staging-plsr.apidev.vendor.example:11000/PLSRHostServices";
        public string CanonicalUri => "/apistaging/product-updates";
        /// <summary>
        /// Evaluates to Staging, the class name, rather than a separate constant.
        /// </summary>
        public string Environment => this.GetType().Name;
        public string Identity => "apidev.vendor.example";
        public string AdminServiceUrl => "https://mgmt-qa.dev.gwapi.vendorcloud.example/";
        public string RelayHostUrl => "relayhost-qa.dev.gwapi.vendorcloud.example"; 
        public string SmartStyleUrl => "https://cag-test.vendorcloud.example/ehr/qa/fhir-api";
        public string FhirServerAddress => "https://cag-test.vendorcloud.example";
        public string EnterpriseApiBaseUrl => "https://cag-test.vendorcloud.example";
    }
}
