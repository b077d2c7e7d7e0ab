/*
 * The minimal database identity: server, database name and user name, with no password.
 */
namespace GalraNo.Api.Nexus.ServiceManager.Settings
{
    public interface IDatabaseSettings
    {
        public string ServerName { get; set; }
        public string Database { get; set; }
        public string UserName { get; set; }
    }
}
