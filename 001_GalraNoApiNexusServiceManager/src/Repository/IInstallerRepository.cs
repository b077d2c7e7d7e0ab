/*
 * Declares data access for the installer database, mostly as IQueryable sources plus add, update,
 * delete and user and permission actions. IQueryable results are deferred, so callers can add
 * Where or Select before anything runs. It extends IDisposable, so whoever creates an
 * implementation must dispose it after the last query has run.
 */
using System;
using System.Linq;
using GalraNo.Api.Nexus.ServiceManager.Data.Dto;
using GalraNo.Api.Nexus.ServiceManager.Data.Model;
using GalraNo.Api.Nexus.ServiceManager.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Repository
{
    public interface IInstallerRepository : IDisposable
    {
        IQueryable<LicenseMasterEntry> GetLicenseMasterEntry();
        /// <summary>
        /// Qualified because the imported ServiceManager.Model namespace also has a LicenseDetail,
        /// the one used by the licensing view model.
        /// </summary>
        IQueryable<Data.Model.LicenseDetail> GetLicenseDetails();
        IQueryable<SysInfo> GetSysInfo();
        IQueryable<ConfigurationOption> GetConfigurationOptions();

        void AddOrUpdateDatabaseConfigurationOption(ConfigurationOption configurationOption);

        /// <summary>
        /// Qualified so it does not clash with System.Version, which the System import brings in.
        /// </summary>
        IQueryable<Data.Model.Version> GetVersions();

        void RemoveConfigurationOptions(ConfigurationOption configurationOption);
        IQueryable<Enterprise> GetEnterprises();
        IQueryable<Practice> GetPractices();
         IQueryable<UserDto> GetUsers();
        IQueryable<InterfacePractice> GetInterfacePractices();
        void AddOid(InterfacePractice oid);
        IQueryable<NxmdEnterprise> GetNxmdEnterprises();
        void AddOrUpdateNxmdEnterprise(NxmdEnterprise nxmdEnterprise);
        IQueryable<NxmdPractices> GetNxmdPractices();
        void AddOrUpdateNxmdPractices(NxmdPractices nxmdPractice);
        /// <summary>
        /// Takes no argument, so nothing here limits which practice rows are deleted.
        /// </summary>
        void DeleteNxmdPractices();
        /// <summary>
        /// Returns an int, while ActivateServiceUser, DeactivateServiceUser and
        /// AddOrUpdateLoginDefaults all identify a user by an int id.
        /// </summary>
        int AddUser(UserMasterEntry user);
        void ActivateServiceUser(int userId, string password);
        IQueryable<SecurityGroup> GetSecurityGroups();
        /// <summary>
        /// Takes the group id as an int, the same key CreateGroupPermissions and
        /// UpdateGroupPermissions use.
        /// </summary>
        SecurityGroup CreateSecurityGroup(string enterpriseId, string practiceId, int groupId);
        void CreateGroupPermissions(int groupId);
        void AddOrUpdateUserGroupXref(UserGroupXref userGroupXref);
        void AddOrUpdateLoginDefaults(int newUserId, string enterprise, string practice);
        void AddOrUpdateLicenseDetail(Data.Model.LicenseDetail licenseDetail);
        void DeleteLicenseDetail(Data.Model.LicenseDetail licenseDetail);
        void DeactivateServiceUser(int userId);
        void SaveLicense(LicenseMasterEntry license);
        string GetServerName();
        void UpdateUser(UserMasterEntry user);
        /// <summary>
        /// The explicit public modifier is allowed on interface members and means the same as
        /// leaving it off.
        /// </summary>
        public IQueryable<ApiUsers> GetLicensedApiUsers();
        void UpdateGroupPermissions(int groupId);
        UserMasterEntry GetUser(string loginId, string enterpriseId, string practiceId);
        void DeactivateEnterpriseApiServiceUser(int serviceAccountUserId);
    }
}
