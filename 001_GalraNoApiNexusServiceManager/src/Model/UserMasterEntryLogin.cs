namespace GalraNo.Api.Nexus.ServiceManager.Model
{
    public class UserMasterEntryLogin
    {
        /// <summary>
        /// Holds the login entry data; Key is the record key.
        /// </summary>
        public string GeneratedBy { get; set; }
        public string Xml { get; set; }
        public int UserId { get; set; }
        public int Key { get; set; }
    }
}
