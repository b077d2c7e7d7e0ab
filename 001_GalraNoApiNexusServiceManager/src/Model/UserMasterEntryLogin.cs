/*
 * Carries one user entry's login data: user id, key, login and email login names, the generating
 * party, XML, and both password fields.
 */
namespace GalraNo.Api.Nexus.ServiceManager.Model
{
    public class UserMasterEntryLogin
    {
        public string GeneratedBy { get; set; }
        public string Xml { get; set; }
        public int UserId { get; set; }
        public int Key { get; set; }
        public string LoginId { get; set; }
        public string EmailLoginId { get; set; }
        /// <summary>
        /// The plain password; HashedPassword is what is stored.
        /// </summary>
        public string Password { get; set; }
        public string HashedPassword { get; set; }
    }
}
