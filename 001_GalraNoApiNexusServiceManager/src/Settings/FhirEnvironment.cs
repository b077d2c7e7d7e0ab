/*
 * Settable pair of values: the selected FHIR environment and the selected EHR FHIR URL.
 */
namespace GalraNo.Api.Nexus.ServiceManager.Settings
{
    public class FhirEnvironment : IFhirEnvironment
    {
        public string SelectedFhirEnvironment { get; set; }
        public string SelectedEhrFhirUrl { get; set; }
    }
}
