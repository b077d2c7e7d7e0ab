/*
 * Fallback values that the configuration managers return when a setting is missing.
 */
namespace GalraNo.Api.Common.Configuration
{
    public class DefaultConfigOptions
    {
        public const string DefaultLogLevel = "INFO";
        public const string LogFilePath = "logs\\service.log";
        public const string MgmtApiUrl = "http://localhost:81/";
    }
}
