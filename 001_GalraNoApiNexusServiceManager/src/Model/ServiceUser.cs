namespace GalraNo.Api.Nexus.ServiceManager.Model
{
    /// <summary>
    /// A practice's patient-access service user as listed on the patient API access page.
    /// UserId is set only for a user still to be created (the id it will get).
    /// </summary>
    public class ServiceUser
    {
        public string EnterpriseId { get; set; }
        public string EnterpriseName { get; set; }
        public string PracticeId { get; set; }
        public string PracticeName { get; set; }
        public bool ActiveStatus { get; set; }
        public bool PreviousActiveStatus { get; set; }
        public string LoginId { get; set; }
        public string Password { get; set; }
        public string EmailLoginId { get; set; }
        public int? UserId { get; set; }
    }
}
