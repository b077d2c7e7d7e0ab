/*
 * Replaces backslashes and forward slashes with dots, so "HOST\SQL01" becomes "HOST.SQL01".
 */
namespace GalraNo.Api.Nexus.ServiceManager.Helpers
{
    public static class ServerNameHelper
    {
        public static string GetLicensedServerNameEscaped(string servername)
        {
            return servername.Replace('\\', '.').Replace('/', '.');
        }
    }

}
