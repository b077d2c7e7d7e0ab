/*
 * Holds the chosen FHIR environment and EHR FHIR URL; both are nullable and may be unset.
 */
#nullable enable
namespace GalraNo.Api.Nexus.ServiceManager.Settings
{
    public interface IFhirEnvironment
    {
        public string? SelectedFhirEnvironment { get; set; }

        public string? SelectedEhrFhirUrl { get; set; }
    }
}
