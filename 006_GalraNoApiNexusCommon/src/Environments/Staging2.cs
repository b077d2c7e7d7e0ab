/*
 * A second staging set for IEnvironment, all constants. Its FHIR server and enterprise API
 * addresses equal Production's, and its SmartStyleUrl shares that host but uses a staging path.
 */
using System.Configuration;

namespace GalraNo.Api.Nexus.Common.Environments
{
    /// <summary>
    /// The Configuration properties for Staging
    /// </summary>
    public class Staging2 : IEnvironment
    {
        public string StagingTypeEnvironment => "https://router-staging.prod.gwapi.vendorcloud.example";
        /// <summary>
        /// Ends in apistaging2, and CanonicalUri repeats that segment.
        /// </summary>
        public string ReleaseTypeUrl => "https://nexus.api.vendor.example/apistaging2";
        public string PlsrUrl => "net.tcp://staging2-plsr.apidev.vendor.example/";
        public string PlsrActivationServicesUrl => "net.tcp://staging2-plsr.apidev.vendor.example:11000/PLSRActivationService";
        public string PlsrHostServicesUrl => "net.tcp://staging2-plsr.apidev.vendor.example:11000/PLSRHostServices";
        /// <summary>
        /// Evaluates to Staging2, the class name, rather than a separate constant.
        /// </summary>
        public string Environment => this.GetType().Name;
        public string Identity => "apidev.vendor.example";
        public string CanonicalUri => "/apistaging2/product-updates";
        public string AdminServiceUrl => "https://mgmt-staging.prod.gwapi.vendorcloud.example/";
        public string RelayHostUrl => "relayhost-staging.prod.gwapi.vendorcloud.example"; 
        public string SmartStyleUrl => "https://fhir.vendor.example/ehr/staging/fhir-api";
        public string FhirServerAddress => "https://fhir.vendor.example";
        public string EnterpriseApiBaseUrl => "https://nativeapi.vendor.example";
    }
}
