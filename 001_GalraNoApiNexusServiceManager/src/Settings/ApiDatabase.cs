/*
 * Settable settings for the API database connection: server and licensed server names, database,
 * user name, a SecureString password, the remember-password flag, database version and the
 * production and non-production instance flags.
 */
using System.Security;

namespace GalraNo.Api.Nexus.ServiceManager.Settings
{
    public class ApiDatabase : IApiDatabase
    {
        public string ServerName { get; set; }
        public string LicensedServerName { get; set; }
        public string Database { get; set; }
        public string UserName { get; set; }
        public SecureString Password { get; set; }
        public bool RememberPassword { get; set; }
        public string DatabaseVersion { get; set; }
        public string LicensedServerNameEscaped { get; set; }
        public bool ProdInstance { get; set; }
        public bool NonProductionInstance { get; set; }
    }
}
