/*
 * Production values for IEnvironment. Each member returns a constant, so switching environments
 * means choosing a different implementation rather than editing settings.
 */
using System.Configuration;

namespace GalraNo.Api.Nexus.Common.Environments
{
    /// <summary>
    /// The Configuration properties for Production
    /// </summary>
    public class Production : IEnvironment
    {
        public string StagingTypeEnvironment => "https://router-production.prod.gwapi.vendorcloud.example";
        public string ReleaseTypeUrl => "https://nexus.api.vendor.example/api";
        public string PlsrUrl => "net.tcp://plsr.api.vendor.example";
        public string PlsrActivationServicesUrl => "net.tcp://plsr.api.vendor.example:11000/PLSRActivationService";
        public string PlsrHostServicesUrl => "net.tcp://plsr.api.vendor.example:11000/PLSRHostServices";
        /// <summary>
        /// The path matches the one at the end of ReleaseTypeUrl, as it does in the staging classes
        /// with their own segments.
        /// </summary>
        public string CanonicalUri => "/api/product-updates";
        /// <summary>
        /// Evaluates to Production, the class name.
        /// </summary>
        public string Environment => this.GetType().Name;
        public string Identity => "api.vendor.example";
        public string AdminServiceUrl => "https://mgmt.api.vendor.example/";
        public string RelayHostUrl => "relayhost.api.vendor.example";
        public string SmartStyleUrl => "https://fhir.vendor.example/ehr/prod/fhir-api";
        public string FhirServerAddress => "https://fhir.vendor.example";
        public string EnterpriseApiBaseUrl => "https://nativeapi.vendor.example";
    }
}
