using System.Net;

namespace GalraNo.Api.Nexus.ServiceManager.Model
{
    /// <summary>
    /// The management API's answer to a patient-access validation.
    /// </summary>
    public class PatientAccessResult
    {
        public HttpStatusCode HttpStatusCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
