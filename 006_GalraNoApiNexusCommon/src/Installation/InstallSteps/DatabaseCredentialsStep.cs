/*
 * Reads the connection string named Main from the application configuration, splits it into
 * database settings through the configuration utilities, and stores them on the context. Install
 * and revert do the same thing, because several steps on both paths read the server and database
 * from these settings.
 */
using System.Configuration;
using System.Threading;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Common.Utils;

namespace GalraNo.Api.Nexus.Common.Installation.InstallSteps
{
    public class DatabaseCredentialsStep : IDatabaseCredentialsStep 
    {
        private readonly IConfigurationUtils _configurationUtils;
        
        public DatabaseCredentialsStep(IConfigurationUtils configurationUtils)
        {
            _configurationUtils = configurationUtils;
        }

        public DeploymentProcessState Execute(InstallStepsContext request, CancellationToken cancellationToken)
        {
            CreateDatabaseCredentials(request);

            return new DeploymentProcessState();
        }

        private void CreateDatabaseCredentials(InstallStepsContext request)
        {
            // The ConfigurationManager indexer returns null when no Main entry exists, so reading
            // ConnectionString then throws and the step fails.
            string connectionString = ConfigurationManager.ConnectionStrings["Main"].ConnectionString;

            request.DatabaseSettings = _configurationUtils.GetDatabaseConnectionComponents(connectionString);
        }

        public DeploymentProcessState Revert(InstallStepsContext request)
        {
            CreateDatabaseCredentials(request);

            return new DeploymentProcessState();
        }
        private const string ProgressMessage = "Retrieving Database Credentials";
        public string InstallMessage { get { return ProgressMessage; } }
        public string UninstallMessage { get { return ProgressMessage; } }
        public int Progress { get; set; }
    }
}
