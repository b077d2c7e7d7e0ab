using System;

namespace GalraNo.Api.Nexus.Common.Utils
{
    /// <summary>
    /// The parts of the "Main" connection string that the install steps and the services'
    /// configuration files use. LicensedServerNameEscaped is the regex-escaped form that goes into
    /// instance names and service-name patterns ("server.database").
    /// Dispose drops the values that hold the password.
    /// </summary>
    public class DatabaseConnectionComponents : IDisposable
    {
        public string ConnectionString { get; set; }
        public string ServerName { get; set; }
        public string LicensedServerName { get; set; }
        public string LicensedServerNameEscaped { get; set; }
        public string Database { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }

        public void Dispose()
        {
            Password = null;
            ConnectionString = null;
        }
    }
}
