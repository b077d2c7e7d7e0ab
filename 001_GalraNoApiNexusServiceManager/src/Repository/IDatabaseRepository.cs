/*
 * Declares SQL Server operations that each take a server, a user name and a SecureString password.
 * They cover a connection test, checks that a database is a valid EHR, blob or audit database,
 * reads of version, site id, auth key and install configuration, a database listing, and one write
 * of an EHR FHIR URL.
 */
using System.Collections.Generic;
using System.Security;
using GalraNo.Api.Nexus.Common.Errors;

#nullable enable

namespace GalraNo.Api.Nexus.ServiceManager.Repository
{
    public interface IDatabaseRepository
    {
        /// <summary>
        /// databaseName defaults to null, so the check can run before any database is chosen; the
        /// result is typed only as object.
        /// </summary>
        object CheckConnection(string serverName, string userName, SecureString password, string? databaseName = null);
        bool CheckForValidEhrDatabase(string serverName, string database, string userName, SecureString password);
        bool CheckForValidBlobDatabase(string serverName, string database, string userName, SecureString password);
        bool CheckForValidAuditDatabase(string serverName, string auditDatabaseName, string auditUserName, SecureString auditPassword);
        string GetDatabaseVersion(string serverIp, string databaseName, string userName, SecureString password);
        List<string> DisplayDatabases(string serverName, string userName, SecureString password);
        string GetSiteId(string serverName, string database, string userName, SecureString password);
        string GetAuthKey(string serverName, string database, string userName, SecureString password);
        string GetInstallConfiguration(string serverName, string database, string userName, SecureString password);
        /// <summary>
        /// Argument order differs from the other methods: the database comes after the password,
        /// followed by an application name and a connect timeout.
        /// </summary>
        void AddEhrFhirUrl(string selectedEhrFhirUrl, string serverName, string userName, SecureString password, string database, string applicationName, int connectTimeout);
    }
}
