/*
 * Holds the chosen API database connection, its version and instance flags. It redeclares
 * ServerName, Database and UserName from IDatabaseSettings, and one public property satisfies
 * both.
 */
using System.Security;

namespace GalraNo.Api.Nexus.ServiceManager.Settings
{
    public interface IApiDatabase : IDatabaseSettings
    {
        public string ServerName { get; set; }
        public string LicensedServerName { get; set; }
        public string LicensedServerNameEscaped { get; set; }
        public string Database { get; set; }
        public string UserName { get; set; }
        public SecureString Password { get; set; }
        public bool RememberPassword { get; set; }
        public string DatabaseVersion { get; set; }
        /// <summary>
        /// ProdInstance and NonProductionInstance are separate flags; nothing here keeps them
        /// opposite.
        /// </summary>
        public bool ProdInstance { get; set; }
        public bool NonProductionInstance { get; set; }
    }
}
