/*
 * Declares the database operations the service manager works through. These cover reading site,
 * install and license identifiers, managing service users and their license entries, and storing
 * configuration options, OIDs and practice or enterprise GUIDs. Several members also probe servers
 * with explicit credentials. Those members take a server name, a user name and a SecureString
 * password and act on the named server; the rest take no connection arguments at all.
 */
using GalraNo.Api.Nexus.Common.Installation.Services;
using GalraNo.Api.Nexus.ServiceManager.Common.Enums;
using GalraNo.Api.Nexus.ServiceManager.Data.Dto;
using GalraNo.Api.Nexus.ServiceManager.Data.Model;
using GalraNo.Api.Nexus.ServiceManager.Model;
using GalraNo.Api.Nexus.ServiceManager.Settings;
using System;
using System.Collections.Generic;
using System.Security;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    public interface IDatabaseEngine
    {
        /// <summary>
        /// Looks up a single user by enterprise and practice; the plural form below takes a list of
        /// login ids instead.
        /// </summary>
        UserDto GetServiceUserIfExist(string enterprise, string practiceId);

        List<UserDto> GetServiceUsersIfExist(List<string> loginIds);

        void AddUserInLicenseMaster(int userId);

        string GetInstallConfiguration(string appName, string instanceName);

        /// <summary>
        /// databaseName is optional and defaults to null, so callers can check a server without
        /// naming a database.
        /// </summary>
        bool CheckConnection(string serverName, string userName, SecureString password, string databaseName = null);

        bool CheckForValidEhrDatabase(string serverName, string database, string userName, SecureString password);

        string GetDatabaseVersion(string serverIp, string databaseName, string userName, SecureString password);

        string DetermineServerName(string serverName, string database, string userName, SecureString password);

        /// <summary>
        /// The DatabaseType value (Ehr, Audit or Storage) is passed alongside the server
        /// credentials, and a list of names comes back.
        /// </summary>
        List<string> DisplayDatabases(string serverName, string userName, SecureString password, DatabaseType databaseType);

        string GetLicenseKey(string productId);

        List<Model.LicenseDetail> GetLicenseDetails(string productId, string limitId);

        void AddEhrFhirUrl(string selectedEhrFhirUrl);

        List<string> GetDocumentLocations();

        string GetEncryptedLicenseKey(string productId);

        string GetServerNameForLicensing();

        string GetDBSiteId();

        /// <summary>
        /// GetSiteId has three overloads: one with no arguments, one taking a gcn, and one taking
        /// explicit server credentials. GetNewSiteId and GetDBSiteId are separate members.
        /// </summary>
        string GetSiteId();

        string GetNewSiteId(int gcn);

        string GetInstallId();

        string GetSiteId(int gcn);

        string GetAuthKey(string serverName, string database, string userName, SecureString password);

        string GetSiteId(string serverName, string database, string userName, SecureString password);

        int GetGcn();

        string GetGalraNoVersion();

        bool CheckIfDatabaseVersionIsCompatible(IGalraNoService service, IApiDatabase apiDatabase);

        /// <summary>
        /// This and UpdateConfigurationOptions take the same appName, instanceName, keyName and
        /// optionValue arguments; RemoveDatabaseConfigurationOption takes the same keys without a
        /// value.
        /// </summary>
        void AddOrUpdateDatabaseConfigurationOption(string appName, string instanceName, string keyName, string optionValue);

        void UpdateConfigurationOptions(string appName, string instanceName, string keyName, string optionValue);

        /// <summary>
        /// Takes a list of int user ids and returns a dictionary keyed by int with bool values.
        /// </summary>
        Dictionary<int, bool> CheckIfApiServiceUsersExistInLicenseDetail(List<int> userIds);

        List<Enterprise> GetEnterprises();

        List<Practice> GetPractices();

        void AddOid(string enterpriseOid, string practiceOid, string enterpriseId, string practiceId, int externalSystemId);

        bool DoesOidExist(string enterpriseId, string practiceId, int externalSystemId);

        Guid GetNxmdPracticeGuid(string enterprise, string practice);

        void AddNxmdPracticeGuid(string enterprise, string practice, Guid nxmdPracticeGuid, string practiceName);

        void AddNxmdEnterpriseGuid(string enterpriseId, string practiceId, Guid nxmdEnterpriseGuid, string practiceName, string enterpriseName);

        Guid GetNxmdEnterpriseGuid(string enterpriseId);

        void ActivateServiceUser(UserDto user, string enterpriseId, string practiceId, bool generateNewPassword);

        /// <summary>
        /// newUserId is nullable, so callers can pass null instead of an id.
        /// </summary>
        UserDto AddServiceUser(string enterprise, string practice, string lastName, string siteId,
            UserMasterEntryLogin userMasterEntryLogin, int? newUserId);

        void DeleteUserFromLicenseDetail(int userId);

        string GetPlsrRegistrationUrl();

        void DeactivateServiceUser(int userId);

        void SaveLicenseKey(string productId, string encryptedLicenseKey);

        void AddGcn(int numericGcn);

        void RemoveDatabaseConfigurationOption(string appName, string instanceName, string keyName);

        bool CheckIfAdvancedAuditIsEnabled();

        List<ApiUsers> GetLicensedApiUsers();

        UserMasterEntryLogin CreateUserMasterEntryLogin(string enterprise, string practice, string siteId, int gcn);

        /// <summary>
        /// Second GetInstallConfiguration overload, taking server credentials instead of app and
        /// instance names.
        /// </summary>
        string GetInstallConfiguration(string serverName, string database, string userName, SecureString password);

        UserDto UpdateServiceUser(UserDto userDto, UserMasterEntryLogin userLogin, string enterpriseId,
            string practiceId, bool deactivate);

        void DeleteLicensedApiUser(int userId);

        List<DSNDetail> GetDSNDetails();

        int GetMinServiceUserId();

        void DeleteNxmdPractices();
    }
}
