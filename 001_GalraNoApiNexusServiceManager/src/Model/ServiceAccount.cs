using System;

namespace GalraNo.Api.Nexus.ServiceManager.Model
{
    /// <summary>
    /// The patient-access account of a practice (not the Windows service account in Settings).
    /// </summary>
    public class ServiceAccount
    {
        public string Name { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public Guid PortalEnterpriseGuid { get; set; }
        public Guid PortalPracticeGuid { get; set; }
        public string PracticeName { get; set; }
        public string EnterpriseName { get; set; }
        public string LastName { get; set; }
    }
}
