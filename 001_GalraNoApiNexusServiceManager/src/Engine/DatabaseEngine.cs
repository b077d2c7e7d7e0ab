/*
 * Carries out the database work of service installation and setup: creating and updating service
 * user accounts and their group and license rows, reading and writing configuration options,
 * license keys and practice or enterprise records, and finding servers, databases, versions and
 * document folders. Most methods resolve an IInstallerRepository from the container inside a using
 * block and dispose of it before returning. A few open a raw SqlConnection through _database,
 * mostly with the server, user and database of the current instance's IApiDatabase setting and a
 * password taken from the volatile cache. Others pass their arguments straight to
 * IDatabaseRepository. The class keeps no mutable state of its own, so everything shared lives
 * behind the injected services. Login data from CreateUserMasterEntryLogin feeds AddServiceUser or
 * UpdateServiceUser, ActivateServiceUser then gives the user a group, permissions and login
 * defaults, and the gcn from GetGcn feeds GetSiteId.
 */
using Microsoft.Data.SqlClient;
using GalraNo.Api.Common.Encryption;
using GalraNo.Api.Nexus.Common;
using GalraNo.Api.Nexus.Common.DataAccess;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Common.Enums;
using GalraNo.Api.Nexus.ServiceManager.Data.Dto;
using GalraNo.Api.Nexus.ServiceManager.Data.Model;
using GalraNo.Api.Nexus.ServiceManager.Engine.Extensions;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.IoC;
using GalraNo.Api.Nexus.ServiceManager.Model;
using GalraNo.Api.Nexus.ServiceManager.Repository;
using GalraNo.Api.Nexus.ServiceManager.Settings;
using StructureMap;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security;
using System.Text;
using System.Transactions;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    /// <summary>
    /// Every public member is a self-contained operation. Repository work gets a repository scoped
    /// to the single call, so no tracked entity or open query outlives the method that made it.
    /// </summary>
    public class DatabaseEngine : IDatabaseEngine
    {
        /// <summary>
        /// Used only to resolve IInstallerRepository. Each method disposes the instance it gets at
        /// the end of its using block, so results are materialized with ToList or FirstOrDefault
        /// before that block closes.
        /// </summary>
        private readonly IContainer _container;
        private readonly IDatabaseRepository _databaseRepository;
        private readonly ILogger _logger;
        /// <summary>
        /// Gives the IApiDatabase setting for the instance named by _volatileCache.InstanceName.
        /// The raw SQL methods read their server, user and database names from it.
        /// </summary>
        private readonly ISettingsFactory _settings;
        private readonly ISiteIdProvider _siteIdProvider;
        /// <summary>
        /// Opens the SqlConnection for every hand-written SQL command in this class.
        /// </summary>
        private readonly IDatabase _database;
        /// <summary>
        /// Supplies both the current instance name and the SecureString password, which is looked
        /// up with the IApiDatabase setting object as its key.
        /// </summary>
        private readonly IVolatileCache _volatileCache;
        /// <summary>
        /// Read only by AddEhrFhirUrl, which passes its ApplicationName() on to the repository.
        /// </summary>
        private readonly IInstallInfoProvider _installHelper;
        /// <summary>
        /// The constructor only stores its arguments. Nothing is checked here, so a missing
        /// dependency surfaces only when a method first uses it.
        /// </summary>
        public DatabaseEngine(IInstallInfoProvider installHelper, IVolatileCache volatileCache, ISettingsFactory settings, IContainer container, IDatabaseRepository databaseRepository, ISiteIdProvider siteIdProvider, IDatabase database, Common.ILogger logger)
        {
            _volatileCache = volatileCache;
            _settings = settings;
            _container = container;
            _databaseRepository = databaseRepository;
            _siteIdProvider = siteIdProvider;
            _database = database;
            _logger = logger;
            _installHelper = installHelper;
        }

        /// <summary>
        /// Passes the user id to the repository, which decides what deactivation changes.
        /// </summary>
        public void DeactivateServiceUser(int userId)
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                triggerRepo.DeactivateServiceUser(userId);
            }
        }

        /// <summary>
        /// Writes the gcn with plain SQL on the connection described by the current instance's
        /// settings, rather than through the repository.
        /// </summary>
        public void AddGcn(int gcn)
        {
            // The setting is keyed by the cached instance name, and the same setting object is
            // then the cache key for its password.
            var apiDatabase = _settings.GetOrCreateSetting<IApiDatabase>(_volatileCache.InstanceName);
            {
                using (var sqlConnection = _database.OpenConnection(apiDatabase.ServerName,
                    apiDatabase.UserName,
                    _volatileCache.Get<SecureString>(apiDatabase),
                    apiDatabase.Database))
                {
                    using (var cmd = new SqlCommand())
                    {
                        // Sending the value as @gcn keeps it out of the SQL text.
                        cmd.Parameters.AddWithValue("@gcn", gcn);
                        // The statement has no WHERE clause, so every row of sys_info gets the new
                        // gcn.
                        cmd.CommandText = "update sys_info set gcn = @gcn";
                        cmd.Connection = sqlConnection;

                        // ExecuteScalar runs the update, and its return value is ignored.
                        cmd.ExecuteScalar();
                    }
                }
            }
        }

        /// <summary>
        /// Removes at most one option, the first one left after the app, instance and key name
        /// chain. Nothing happens when no option is found.
        /// </summary>
        public void RemoveDatabaseConfigurationOption(string appName, string instanceName, string keyName)
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                var result = triggerRepo
                    .GetConfigurationOptions()
                    .WithAppName(appName)
                    .WithInstanceName(instanceName)
                    .WithKeyName(keyName)
                    .FirstOrDefault();

                if (result != null)
                {
                    triggerRepo.RemoveConfigurationOptions(result);
                }
            }
        }

        /// <summary>
        /// Only the first sys_info row counts. Its flag is upper-cased, so "y" and "Y" give true,
        /// while "N", a null flag or no row at all give false through the null-conditional chain.
        /// </summary>
        public bool CheckIfAdvancedAuditIsEnabled()
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                return triggerRepo.GetSysInfo()
                              .Select(x => new { x.NGAuditEnabledInd })
                              .FirstOrDefault()?.NGAuditEnabledInd?.ToUpper() == "Y";
            }
        }

        /// <summary>
        /// Keeps one license master entry per product id, either updating it in place or creating
        /// it, and skips the write when the stored key already matches.
        /// </summary>
        public void SaveLicenseKey(string productId, string encryptedLicenseKey)
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                var licenseMaster = triggerRepo.GetLicenseMasterEntry().WithProductId(productId).FirstOrDefault();
                if (licenseMaster != null)
                {
                    // The comparison ignores case, so a stored "AB12" and a new "ab12" count as
                    // equal and nothing is saved.
                    if (string.Equals(licenseMaster.license_key, encryptedLicenseKey, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // license key is already set and does not require any save changes
                        return;
                    }
                    else
                    {
                        // An existing entry keeps its creation fields; only the key and the modify
                        // fields change, with user 0 and local time.
                        licenseMaster.license_key = encryptedLicenseKey;
                        licenseMaster.modified_by = 0;
                        licenseMaster.modify_timestamp = DateTime.Now;
                    }
                }
                else
                {
                    // A new entry gets user 0 and the same local time for both its create and
                    // modify stamps.
                    licenseMaster = new LicenseMasterEntry
                    {
                        product_id = productId,
                        license_key = encryptedLicenseKey,
                        created_by = 0,
                        create_timestamp = DateTime.Now,
                        modified_by = 0,
                        modify_timestamp = DateTime.Now
                    };
                }
                // Both the update and the insert branch go through this one SaveLicense call.
                triggerRepo.SaveLicense(licenseMaster);
            }
        }

        /// <summary>
        /// Returns an empty string, not null, when no URL option is stored, so callers can test
        /// with string.IsNullOrEmpty.
        /// </summary>
        public string GetPlsrRegistrationUrl()
        {
            string returnValue = string.Empty;
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                var result = triggerRepo
                    .GetConfigurationOptions()
                    .WithAppName("API")
                    .WithInstanceName("NexusPLSR")
                    .WithKeyName("URL")
                    .FirstOrDefault();
                if (result != null)
                {
                    returnValue = result.OptionValue;
                }
            }
            return returnValue;
        }

        public void DeleteUserFromLicenseDetail(int userId)
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                // The user id is matched as text. This lookup does not narrow by product or limit,
                // unlike DeleteLicensedApiUser, so it takes whichever detail the chain yields
                // first.
                var result = triggerRepo.GetLicenseDetails().WithUserId(userId.ToString()).FirstOrDefault();
                if (result != null)
                {
                    // Only that one matching detail is deleted; a missing one is silently ignored.
                    triggerRepo.DeleteLicenseDetail(result);
                }
            }
        }

        /// <summary>
        /// Builds a fresh login for a practice's service account: a fixed login id, a random
        /// password and its SHA-256 based hash, plus an email login id derived from a checksum.
        /// Nothing is written to the database here.
        /// </summary>
        public UserMasterEntryLogin CreateUserMasterEntryLogin(string enterprise, string practice,
            string siteId, int gcn)
        {
            using (var sha = new NGSHA(SHATypes.SHA256))
            {
                // GetServiceUserIfExist rebuilds this same "Pat_{enterprise}_{practice}" pattern
                // to find the account, so the two must stay in step.
                var loginId = $@"Pat_{enterprise}_{practice}";
                // The plain password is a new GUID string. It is returned in Password beside the
                // hash, so the caller holds the only plain copy.
                var password = Guid.NewGuid().ToString();
                var encryptedPassword = sha.NGEncryptPassword(loginId, password);

                // Each new try uses a fresh GUID, and the loop ends once the hashed text has no
                // "0A" substring. ActivateServiceUser repeats the same rule, so a change here
                // belongs there too.
                while (encryptedPassword.Contains("0A"))
                {
                    password = Guid.NewGuid().ToString();
                    encryptedPassword = sha.NGEncryptPassword(loginId, password);
                }

                _logger.Debug($"GCN is {gcn}");
                // The checksum covers site id, gcn, enterprise and practice joined with no
                // separator. For example, "S1", 5, "E", "P" hash the text "S15EP".
                var checksum = CRC32.GetChecksum($"{siteId}{gcn}{enterprise}{practice}");
                _logger.Debug($"Checksum is {checksum}");
                // "X8" pads to eight upper-case hex digits and Remove(0, 2) drops the "0x" prefix,
                // so a checksum of 255 gives "000000FF".
                var hexString = String.Format("0x{0:X8}", checksum).Remove(0, 2);
                // The email login id puts those eight hex digits between a fixed prefix and a
                // fixed domain.
                return new UserMasterEntryLogin
                {
                    EmailLoginId = $"PatientApiSvc_{hexString}@galrano.com",
                    LoginId = loginId,
                    Password = password,
                    HashedPassword = encryptedPassword,
                };
            }
        }

        /// <summary>
        /// Finds the existing account by the login id the DTO still carries, then moves it to the
        /// new login id, email id and password hash from userLogin.
        /// </summary>
        public UserDto UpdateServiceUser(UserDto userDto, UserMasterEntryLogin userLogin, string enterpriseId, string practiceId, bool deactivate)
        {
            UserMasterEntry user;
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                user = triggerRepo.GetUser(userDto.LoginId, enterpriseId, practiceId);
                if (user == null)
                {
                    // An account that cannot be found stops the update with an exception instead
                    // of creating one.
                    throw new Exception($"Could not find service account with loginId {userDto.LoginId}");
                }
                _logger.Debug($"Updating userId {user.user_id}");

                user.modify_timestamp = DateTime.Now;
                user.login_id = userLogin.LoginId;
                user.email_login_id = userLogin.EmailLoginId;
                user.password = userLogin.HashedPassword;
                // The deactivate flag can only set delete_ind to "Y". Passing false leaves an
                // already deleted account deleted.
                if (deactivate)
                {
                    user.delete_ind = "Y";
                }

                // UpdateUser receives the same entity that GetUser returned, now changed.
                triggerRepo.UpdateUser(user);
            }

            // The returned Password holds the hash, not the plain password. IsDeleted reads
            // delete_ind after the update, so it is true whenever the stored flag is "Y".
            return new UserDto
            {
                UserId = user.user_id,
                EmailLoginId = userLogin.EmailLoginId,
                LoginId = userLogin.LoginId,
                Password = userLogin.HashedPassword,
                IsDeleted = user.delete_ind == "Y"
            };
        }

        /// <summary>
        /// Inserts a new service account. Unless an id is given, it takes the next free negative
        /// user id below the service id range.
        /// </summary>
        public UserDto AddServiceUser(string enterprise,
          string practice,
          string lastName,
          string siteId,
          UserMasterEntryLogin userMasterEntryLogin,
          int? newUserId = null)
        {
            if (!newUserId.HasValue)
            {
                // For example, when no user id is at or below -2014, GetMinServiceUserId gives
                // -2013, so the new id is -2014. When the lowest id is -2020, the new id is -2021.
                newUserId = GetMinServiceUserId() - 1;
            }
            _logger.Debug($"New user Id is {newUserId}");

            // All the yes/no indicators start as "N", so the account is active, its password never
            // expires and it cannot change it. The create and modify users are 0.
            UserMasterEntry apiUser = new UserMasterEntry
            {
                enterprise_id = enterprise,
                practice_id = practice,
                user_id = newUserId.Value,
                allow_pswd_change_ind = "N",
                password_expires_ind = "N",
                force_new_pwd_ind = "N",
                delete_ind = "N",
                created_by = 0,
                create_timestamp = DateTime.Now,
                modify_timestamp = DateTime.Now,
                modified_by = 0,
                optik_user_ind = "N",
                deact_invalid_login_user_ind = "N",
                credentialed_staff_ind = "N",
                credentialed_staff_Med_ind = "N",
                credentialed_staff_Lab_ind = "N",
                credentialed_staff_Diag_ind = "N",
                login_id = userMasterEntryLogin.LoginId,
                email_login_id = userMasterEntryLogin.EmailLoginId,
                last_name = lastName,
                password = userMasterEntryLogin.HashedPassword
            };

            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                triggerRepo.AddUser(apiUser);
                // The returned DTO carries the new id and the hash in Password, matching what
                // UpdateServiceUser returns.
                return new UserDto
                {
                    UserId = newUserId.Value,
                    EmailLoginId = userMasterEntryLogin.EmailLoginId,
                    LoginId = userMasterEntryLogin.LoginId,
                    Password = userMasterEntryLogin.HashedPassword
                };
            }
        }

        /// <summary>
        /// Makes a service account usable for one enterprise and practice. It can set a new
        /// password, then ensures a "Service Accounts" group with a negative id exists, and finally
        /// links the user to it and sets login defaults.
        /// </summary>
        public void ActivateServiceUser(UserDto user, string enterpriseId, string practiceId, bool generateNewPassword)
        {
            _logger.Debug("Activating service user for Enterprise: " + enterpriseId + " and Practice: " + practiceId);
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                SecurityGroup securityGroup;
                // Without a new password the account row is left alone, and the passed DTO is not
                // changed.
                if (generateNewPassword)
                {
                    _logger.Debug("Generating new password for Enterprise: " + enterpriseId + " and Practice: " +
                                  practiceId);
                    using (var sha = new NGSHA(SHATypes.SHA256))
                    {
                        var password = Guid.NewGuid().ToString();
                        // The hash is salted with the DTO's login id, the same input pattern that
                        // CreateUserMasterEntryLogin uses.
                        var encryptedPassword = sha.NGEncryptPassword(user.LoginId, password);

                        while (encryptedPassword.Contains("0A"))
                        {
                            password = Guid.NewGuid().ToString();
                            encryptedPassword = sha.NGEncryptPassword(user.LoginId, password);
                        }

                        // Only the hash is stored. The plain GUID password is discarded when this
                        // block ends.
                        triggerRepo.ActivateServiceUser(user.UserId, encryptedPassword);
                        // The caller's DTO is changed in place, so it reflects the new hash and
                        // the active state after the call.
                        user.Password = encryptedPassword;
                        user.IsDeleted = false;
                    }
                }

                // An existing group counts only when it matches enterprise, practice, a negative
                // id and the exact name "Service Accounts". A positive-id group with that name is
                // ignored, and a new one is created.
                securityGroup = triggerRepo.GetSecurityGroups().FirstOrDefault(sg => sg.enterprise_id == enterpriseId && sg.practice_id == practiceId && sg.group_id < 0 && sg.group_name == "Service Accounts");
                if (securityGroup == null)
                {
                    _logger.Debug("Creating new security group for Enterprise: " + enterpriseId + " and Practice: " +
                                  practiceId);
                    // The new group takes one below the lowest group id of any practice, or -1
                    // when every id is positive, so it is always negative and unused.
                    var minGroupId = Math.Min(triggerRepo.GetSecurityGroups().Min(sg => sg.group_id), 0) - 1;
                    // The new group and its permissions are created with the same computed id, so
                    // the two stay linked.
                    securityGroup = triggerRepo.CreateSecurityGroup(enterpriseId, practiceId, minGroupId);
                    triggerRepo.CreateGroupPermissions(minGroupId);
                }
                else
                {
                    _logger.Debug("Updating group permissions for Enterprise: " + enterpriseId + " and Practice: " +
                                  practiceId);
                    // An existing group keeps its id; only its permissions are refreshed.
                    triggerRepo.UpdateGroupPermissions(securityGroup.group_id);
                }


                // Both branches end here with the group that was found or created, so repeated
                // calls reuse the same link through the add-or-update calls.
                triggerRepo.AddOrUpdateUserGroupXref(new UserGroupXref { user_id = user.UserId, group_id = securityGroup.group_id });
                triggerRepo.AddOrUpdateLoginDefaults(user.UserId, enterpriseId, practiceId);
            }
        }

        /// <summary>
        /// Records the user as a licensed API user. It writes a license detail with product "API",
        /// limit "APIUSER" and the user id as text, the same triple that
        /// CheckIfApiServiceUsersExistInLicenseDetail and DeleteLicensedApiUser search for.
        /// </summary>
        public void AddUserInLicenseMaster(int userId)
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                var licenseDetail = new Data.Model.LicenseDetail
                {
                    created_by = 0,
                    modified_by = 0,
                    limit_id = "APIUSER",
                    limit_value = userId.ToString(),
                    create_timestamp = DateTime.Now,
                    modify_timestamp = DateTime.Now,
                    product_id = "API"
                };

                triggerRepo.AddOrUpdateLicenseDetail(licenseDetail);
            }
        }

        /// <summary>
        /// Replaces an option by removing the first match and adding a new row, all inside an
        /// ambient TransactionScope. The remove and the add therefore commit together or not at
        /// all.
        /// </summary>
        public void UpdateConfigurationOptions(string appName, string instanceName, string keyName, string optionValue)
        {
            using (var transactionScope = new TransactionScope())
            {
                using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
                {
                    var result = triggerRepo
                        .GetConfigurationOptions()
                        .WithAppName(appName)
                        .WithInstanceName(instanceName)
                        .WithKeyName(keyName)
                        .FirstOrDefault();

                    // if null then the install is new
                    if (result != null)
                    {
                        // The old row is deleted rather than edited, so the replacement gets fresh
                        // create and modify stamps.
                        triggerRepo.RemoveConfigurationOptions(result);
                    }

                    var configOption = new ConfigurationOption
                    {
                        AppName = appName,
                        InstanceName = instanceName,
                        KeyName = keyName,
                        OptionValue = optionValue,
                        CreateTimestamp = DateTime.Now,
                        ModifyTimestamp = DateTime.Now
                    };
                    triggerRepo.AddOrUpdateDatabaseConfigurationOption(configOption);
                }

                // Complete is reached only when both steps succeed. Leaving the scope without it,
                // for example after an exception, rolls the work back.
                transactionScope.Complete();
            }
        }

        public List<Enterprise> GetEnterprises()
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                // ToList runs the query before the repository is disposed at the end of the using
                // block.
                return triggerRepo.GetEnterprises().WithDeleteInd("N").ToList();
            }
        }

        public UserDto GetServiceUserIfExist(string enterprise, string practiceId)
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                // Returns null when no account with that login id exists.
                return triggerRepo.GetUsers().WithLoginId($@"Pat_{enterprise}_{practiceId}").FirstOrDefault();
            }
        }

        public List<UserDto> GetServiceUsersIfExist(List<string> loginIds)
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                // Every login id in the list is looked up in one query; ids without an account are
                // simply absent from the result.
                return triggerRepo.GetUsers().WithLoginIds(loginIds).ToList();
            }
        }

        public List<Practice> GetPractices()
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                return triggerRepo.GetPractices().WithDeleteInd("N").ToList();
            }
        }

        public Dictionary<int, bool> CheckIfApiServiceUsersExistInLicenseDetail(List<int> userIds)
        {
            // Duplicates are removed first because ToDictionary throws on a repeated key.
            userIds = userIds.Distinct().ToList();
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                var serviceUsers = triggerRepo
                    .GetLicenseDetails()
                    .WithProductId("API")
                    .WithLimitId("APIUSER")
                    .WithUserIds(userIds.Select(x => x.ToString()).ToList())
                    .ToList();

                // Each requested id maps to whether a detail row holds its text form. For example,
                // ids [5, 5, 7] with only a "5" row give {5: true, 7: false}.
                return userIds.ToDictionary(x => x, y => serviceUsers.Any(x => x.limit_value == y.ToString()));
            }
        }

        /// <summary>
        /// Removes the API license detail for one user. A missing row is logged as an error and the
        /// method returns without throwing.
        /// </summary>
        public void DeleteLicensedApiUser(int userId)
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                var result = triggerRepo.GetLicenseDetails().WithProductId("API")
                    .WithLimitId("APIUSER").WithUserId(userId.ToString()).FirstOrDefault();
                if (result == null)
                {
                    _logger.Error($"Could not delete service user with userId {userId}");
                    return;
                }
                triggerRepo.DeleteLicenseDetail(result);
            }

        }

        /// <summary>
        /// Returns false only when the stored database version parses and an incompatible entry has
        /// the same Major, Minor and Build; Revision is ignored. An unparseable version, or no
        /// incompatible versions, gives true.
        /// </summary>
        public bool CheckIfDatabaseVersionIsCompatible(Nexus.Common.Installation.Services.IGalraNoService service, IApiDatabase apiDatabase)
        {
            if (System.Version.TryParse(apiDatabase.DatabaseVersion, out var dbVersion))
            {
                if (service.IncompatibleVersions != null && service.IncompatibleVersions.Any())
                {
                    foreach (var incompatibleVersion in service.IncompatibleVersions)
                    {
                        if (dbVersion.Major == incompatibleVersion.Major &&
                             dbVersion.Minor == incompatibleVersion.Minor &&
                             dbVersion.Build == incompatibleVersion.Build)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        public string GetGalraNoVersion()
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                // The newest "PKG" row by CreateTimestamp is taken, so older rows for that product
                // are ignored.
                var result =
                    triggerRepo.GetVersions().Where(_ => _.ProductId == "PKG").OrderByDescending(_ => _.CreateTimestamp)
                        .FirstOrDefault();

                if (result == null)
                {
                    // With no such row the version is unknown, and this throws rather than
                    // returning an empty value.
                    throw new Exception("Cannot Determine Version Of GalraNo Primary Database");
                }

                return result.VersionNumber;
            }
        }

        /// <summary>
        /// True only when the repository check returns 1. Any exception is logged and reported as
        /// false, so callers cannot tell a refused login from an unreachable server.
        /// </summary>
        public bool CheckConnection(string serverName, string userName, SecureString password, string databaseName = null)
        {
            try
            {
                return (int)_databaseRepository.CheckConnection(serverName, userName, password, databaseName) == 1;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return false;
            }
        }

        public List<ApiUsers> GetLicensedApiUsers()
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                // ToList materializes the users before the repository is disposed.
                return triggerRepo.GetLicensedApiUsers().WithProductId("API").ToList();
            }
        }

        public bool CheckForValidEhrDatabase(string serverName, string database, string userName, SecureString password)
        {
            _logger.Debug("Calling IDatabaseRepository.CheckForValidEhrDatabase()");
            // Passes the arguments on unchanged; the check itself is inside the repository.
            return _databaseRepository.CheckForValidEhrDatabase(serverName, database, userName, password);
        }

        public bool CheckForValidBlobDatabase(string serverName, string database, string userName, SecureString password)
        {
            _logger.Debug("Calling IDatabaseRepository.CheckForValidBlobDatabase()");
            return _databaseRepository.CheckForValidBlobDatabase(serverName, database, userName, password);
        }

        public bool CheckForValidAuditDatabase(string serverName, string auditDatabaseName, string auditUserName, SecureString auditPassword)
        {
            _logger.Debug("Calling IDatabaseRepository.CheckForValidAADatabase()");
            // Passes the arguments on unchanged; the audit check is inside the repository.
            return _databaseRepository.CheckForValidAuditDatabase(serverName, auditDatabaseName, auditUserName,
                auditPassword);
        }

        public string GetDatabaseVersion(string serverIp, string databaseName, string userName, SecureString password)
        {
            _logger.Debug("Calling IDatabaseRepository.GetDatabaseVersion()");
            // Returns whatever version text the repository reads, without parsing it.
            return _databaseRepository.GetDatabaseVersion(serverIp, databaseName,
                userName, password);
        }

        public string DetermineServerName(string serverName, string database, string userName, SecureString password)
        {
            // ISNULL falls back to @@SERVERNAME when HADR is on but no listener serves the
            // database.
            var cmdText = @"IF SERVERPROPERTY ('IsHadrEnabled') = 1 
            BEGIN
                 SELECT ISNULL(
	             (SELECT TOP 1 agl.dns_name
	             FROM sys.availability_group_listeners agl 
                 INNER JOIN sys.availability_databases_cluster adc 
                 ON adc.group_id = agl.group_id
                 WHERE adc.database_name = @database), @@SERVERNAME)
            END
            ELSE
            BEGIN
                SELECT @@SERVERNAME
            END";

            using (var sqlConnection = _database.OpenConnection(serverName, userName, password, database))
            {
                using (var cmd = new SqlCommand(cmdText, sqlConnection))
                {
                    // A null database is sent as an empty string, because a parameter whose value
                    // is C# null is not sent and the command fails. The empty name matches no
                    // listener, so the result falls back to @@SERVERNAME.
                    cmd.Parameters.AddWithValue("@database", database ?? string.Empty);
                    var value = cmd.ExecuteScalar();

                    // Null (no row), DBNull and blank text are all treated as failure and end in
                    // the exception below.
                    if (value != null && value != DBNull.Value && !string.IsNullOrWhiteSpace(value.ToString()))
                    {
                        return value.ToString();
                    }
                    throw new Exception("Cannot Determine ServerName. Please check the database for @@SERVERNAME property" +
                                                 " or the availability group listener dns_name property");
                }
            }
        }

        public string GetServerNameForLicensing()
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                // The repository chooses how the name is read; a null answer is turned into an
                // exception.
                var response = triggerRepo.GetServerName();
                if (response == null)
                {
                    throw new Exception("Cannot Determine ServerName. Please check the database for @@SERVERNAME property");
                }
                return response;
            }
        }

        /// <summary>
        /// Lists the databases on a server. With 20 or fewer, it keeps only those passing the EHR
        /// or storage check for the requested type; with more than 20, every name is returned
        /// unchecked.
        /// </summary>
        public List<string> DisplayDatabases(string serverName, string userName, SecureString password, DatabaseType databaseType)
        {
            var databasesWithSpecificSqlApp = new List<string>();
            try
            {
                var databases = _databaseRepository.DisplayDatabases(serverName, userName, password);
                // A null list from the repository gives an empty result instead of an error.
                if (databases == null) return databasesWithSpecificSqlApp;
                // For example, 20 databases mean 20 validity checks, each its own call, but 21
                // databases skip the checks and return all 21 names.
                if (databases.Count <= 20)
                {
                    foreach (string db in databases)
                    {
                        var dbExists = false;
                        switch (databaseType)
                        {
                            case DatabaseType.Ehr:
                                dbExists = CheckForValidEhrDatabase(serverName, db, userName, password);
                                break;
                            case DatabaseType.Storage:
                                dbExists = CheckForValidBlobDatabase(serverName, db, userName, password);
                                break;
                            // Any type other than Ehr and Storage throws; the catch below wraps
                            // that exception like any other.
                            default:
                                throw new Exception("Unknown type of database");
                        }

                        if (dbExists)
                        {
                            databasesWithSpecificSqlApp.Add(db);
                        }
                    }
                }
                else
                {
                    foreach (string db in databases)
                    {
                        databasesWithSpecificSqlApp.Add(db);
                    }
                }
            }

            catch (Exception exc)
            {
                // Every failure, including the unknown-type case, is rethrown as a plain Exception
                // whose message holds the original exception's text.
                throw new Exception($"Error: {exc}");
            }

            return databasesWithSpecificSqlApp;
        }

        public string GetLicenseKey(string productId)
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                var result = triggerRepo.GetLicenseMasterEntry().WithProductId(productId).FirstOrDefault();
                // Returns null when the product has no license entry. The query and result match
                // GetEncryptedLicenseKey.
                return result?.license_key;
            }
        }

        public Guid GetNxmdPracticeGuid(string enterprise, string practice)
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                var nxmdPractice = triggerRepo.GetNxmdPractices().WithEnterpriseId(enterprise).WithPracticeId(practice)
                    .Select(x => new { x.nx_practice_id }).FirstOrDefault();
                // Guid.Empty stands for "no record" when no row matches the enterprise and
                // practice.
                return nxmdPractice?.nx_practice_id ?? Guid.Empty;
            }
        }

        /// <summary>
        /// Writes the practice record with the given id and name. Every feature flag starts as "N"
        /// except the enrollment email prompt, which is "Y", and both creator ids are Guid.Empty.
        /// </summary>
        public void AddNxmdPracticeGuid(string enterprise, string practice, Guid nxmdPracticeGuid, string practiceName)
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                var nxmdPractice = new NxmdPractices
                {
                    nx_practice_id = nxmdPracticeGuid,
                    delete_ind = "N",
                    nx_created_by = Guid.Empty,
                    nx_modified_by = Guid.Empty,
                    create_timestamp = DateTime.Now,
                    modify_timestamp = DateTime.Now,
                    enterprise_id = enterprise,
                    practice_id = practice,
                    nextmd_enabled = "N",
                    practice_name = practiceName,
                    self_enrl_enabled = "N",
                    appt_req_enabled = "N",
                    enrol_email_prompt = "Y",
                    rt_act_bal_enabled = "N"
                };

                triggerRepo.AddOrUpdateNxmdPractices(nxmdPractice);
            }
        }

        public void AddNxmdEnterpriseGuid(string enterpriseId,
            string practiceId,
            Guid nxmdEnterpriseGuid,
            string practiceName,
            string enterpriseName)
        {
            // One new random GUID serves as both creator and modifier of the enterprise record.
            Guid createdBy = Guid.NewGuid();

            var nxmdEnterprise = new NxmdEnterprise()
            {
                create_timestamp = DateTime.Now,
                delete_ind = "N",
                enterprise_id = enterpriseId,
                enterprise_name = enterpriseName,
                machine_name = Environment.MachineName,
                modify_timestamp = DateTime.Now,
                nx_created_by = createdBy,
                nx_enterprise_id = nxmdEnterpriseGuid,
                nx_modified_by = createdBy
            };

            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                // Only the enterprise record is written; practiceId and practiceName do not reach
                // it.
                triggerRepo.AddOrUpdateNxmdEnterprise(nxmdEnterprise);
            }
        }

        public Guid GetNxmdEnterpriseGuid(string enterpriseId)
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                // Guid.Empty is returned below when the enterprise has no record.
                var nxmdEnterprise = triggerRepo.GetNxmdEnterprises().WithEnterpriseId(enterpriseId)
                    .Select(x => new { x.nx_enterprise_id })
                    .FirstOrDefault();
                return nxmdEnterprise?.nx_enterprise_id ?? Guid.Empty;
            }
        }


        /// <summary>
        /// Adds an external-system mapping for a practice. The effective date is now and every
        /// export and sync flag is "N". There is no duplicate check here, so callers use
        /// DoesOidExist first.
        /// </summary>
        public void AddOid(string enterpriseOid, string practiceOid, string enterpriseId, string practiceId, int externalSystemId)
        {
            var oid = new InterfacePractice
            {
                create_timestamp = DateTime.Now,
                created_by = 0,
                effective_date = DateTime.Now,
                enterprise_id = enterpriseId,
                epm_gen_mrn_ind = "N",
                export_charge_ind = "N",
                export_delete_charge_ind = "N",
                export_encounter_ind = "N",
                export_lab_order_ind = "N",
                export_medication_ind = "N",
                practice_id = practiceId,
                external_system_id = externalSystemId,
                external_practice_id = practiceOid,
                external_enterprise_id = enterpriseOid,
                export_new_patient_ind = "N",
                export_update_patient_ind = "N",
                modified_by = 0,
                modify_timestamp = DateTime.Now,
                patient_synch_ind = "N",
                log_enabled_ind = "N"
            };
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                triggerRepo.AddOid(oid);
            }
        }

        public bool DoesOidExist(string enterpriseId, string practiceId, int externalSystemId)
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                // Matches enterprise, practice and external system id together; another system id
                // for the same practice does not count.
                return triggerRepo.GetInterfacePractices().Any(x => x.enterprise_id == enterpriseId &&
                                                           x.practice_id == practiceId && x.external_system_id == externalSystemId);
            }
        }

        public List<Model.LicenseDetail> GetLicenseDetails(string productId, string limitId)
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                // The first ToList runs the query, and the mapping into Model.LicenseDetail then
                // happens in memory on the fetched rows.
                var result = triggerRepo.GetLicenseDetails().WithProductId(productId).WithLimitId(limitId).ToList().Select(x =>
                    new Model.LicenseDetail { ProductId = x.product_id, LimitId = x.limit_id, LimitValue = x.limit_value })
                    .ToList();

                return result;
            }
        }

        /// <summary>
        /// Collects the distinct folder paths where document, image, report and related files live,
        /// as read by one SQL batch on the current instance's database.
        /// </summary>
        public List<string> GetDocumentLocations()
        {
            var apiDatabase = _settings.GetOrCreateSetting<IApiDatabase>(_volatileCache.InstanceName);
            var locations = new List<string>();

            using (var sqlConnection = _database.OpenConnection(apiDatabase.ServerName, apiDatabase.UserName,
                       _volatileCache.Get<SecureString>(apiDatabase), apiDatabase.Database))
            {
                // The batch picks one of two unions depending on whether any S3 storage exists.
                // Without S3 it also includes patient_documents and patient_images locations.
                // COALESCE(NULLIF(x, ''), preference) uses the preference value when a location is
                // blank or null, UNION drops duplicates, and folders equal to an S3
                // connection_info are excluded.
                var sqlqry = "IF EXISTS" +
"(SELECT 1 FROM storage WHERE storage_type = 'S3') " +
"BEGIN " +
  " SELECT x.folder " +
"FROM(" +
   "SELECT DISTINCT COALESCE(NULLIF(s.connection_info, ''), p.preference_value) AS folder " +
    "FROM practice_emr e " +
    "LEFT JOIN storage s ON (e.document_storage_id = s.storage_id), " +
    "preference_list p " +
    "WHERE p.preference_id = 501 and p.user_id = -1 " +
    "UNION " +
    "SELECT DISTINCT COALESCE(NULLIF(s.connection_info, ''), p.preference_value) AS folder " +
    "FROM practice_emr e " +
    "LEFT JOIN storage s ON (e.image_storage_id = s.storage_id), " +
    "preference_list p " +
    "WHERE p.preference_id = 201 and p.user_id = -1 " +
    "UNION " +
    "SELECT DISTINCT s.connection_info AS folder " +
    "FROM storage s, practice_misc p " +
    "WHERE s.connection_info <> '' " +
    "AND s.storage_type = 'FILE' " +
    "AND (s.storage_id = p.archive_storage_id OR s.storage_id = p.cache_storage_id OR " +
    "s.storage_id = p.hard_delete_storage_id) " +
    "UNION " +
    "SELECT COALESCE(preference_value, '') AS folder " +
    "FROM preference_list " +
    "WHERE preference_id = 1802 and user_id = -1 " +
    "UNION " +
     "SELECT DISTINCT COALESCE(NULLIF(d.location, ''), p.preference_value) AS folder " +
     "FROM patient_reports d, " +
     "preference_list p " +
     "WHERE p.preference_id = 305 and p.user_id = -1) as x WHERE x.folder NOT IN (SELECT connection_info FROM storage WHERE storage_type = 'S3') " +
     "END " +
  "ELSE " +
"BEGIN " +
  "SELECT x.folder " +
"FROM(" +
   "SELECT DISTINCT COALESCE(NULLIF(d.location, ''), p.preference_value) AS folder " +
    "FROM patient_documents d, " +
    "preference_list p " +
    "WHERE p.preference_id = 501 and p.user_id = -1 " +
    "UNION " +
    "SELECT DISTINCT COALESCE(NULLIF(d.location, ''), p.preference_value) AS folder " +
    "FROM patient_images d, preference_list p " +
    "WHERE p.preference_id = 201 and p.user_id = -1 " +
    "UNION " +
     "SELECT DISTINCT COALESCE(NULLIF(s.connection_info, ''), p.preference_value) AS folder " +
    "FROM practice_emr e " +
    "LEFT JOIN storage s ON (e.document_storage_id = s.storage_id), " +
    "preference_list p " +
    "WHERE p.preference_id = 501 and p.user_id = -1 " +
    "UNION " +
    "SELECT DISTINCT COALESCE(NULLIF(s.connection_info, ''), p.preference_value) AS folder " +
    "FROM practice_emr e " +
    "LEFT JOIN storage s ON (e.image_storage_id = s.storage_id), " +
    "preference_list p " +
    "WHERE p.preference_id = 201 and p.user_id = -1 " +
    "UNION " +
    "SELECT DISTINCT s.connection_info AS folder " +
    "FROM storage s, practice_misc p " +
    "WHERE s.connection_info <> '' " +
    "AND s.storage_type = 'FILE' " +
    "AND (s.storage_id = p.archive_storage_id OR s.storage_id = p.cache_storage_id OR " +
    "s.storage_id = p.hard_delete_storage_id) " +
    "UNION " +
    "SELECT COALESCE(preference_value, '') AS folder " +
    "FROM preference_list " +
    "WHERE preference_id = 1802 and user_id = -1 " +
    "UNION " +
     "SELECT DISTINCT COALESCE(NULLIF(d.location, ''), p.preference_value) AS folder " +
     "FROM patient_reports d, " +
     "preference_list p " +
     "WHERE p.preference_id = 305 and p.user_id = -1) as x WHERE x.folder NOT IN (SELECT connection_info FROM storage WHERE storage_type = 'S3') " +
     "END ";

                using (var cmd = new SqlCommand(sqlqry, sqlConnection))
                {
                    // The reader yields one column per row, the folder text.
                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            var location = rdr.IsDBNull(0) ? null : rdr.GetString(0);
                            // Blank and NULL folders are skipped. The blank fallback from
                            // preference 1802 can return an empty string.
                            if (!string.IsNullOrWhiteSpace(location))
                            {
                                locations.Add(location);
                            }
                        }

                        // The list is returned from inside the using blocks, so the reader and
                        // connection close first.
                        return locations;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the gcn with plain SQL. Unlike GetGcn it does not catch errors, so a connection or
        /// cast failure reaches the caller.
        /// </summary>
        public int GetGcnWithSql()
        {
            var apiDatabase = _settings.GetOrCreateSetting<IApiDatabase>(_volatileCache.InstanceName);
            using (var sqlConnection = _database.OpenConnection(apiDatabase.ServerName, apiDatabase.UserName, _volatileCache.Get<SecureString>(apiDatabase), apiDatabase.Database))
            {
                using (var cmd = new SqlCommand("SELECT gcn from sys_info", sqlConnection))
                {
                    var gcn = cmd.ExecuteScalar();
                    // A missing row makes ExecuteScalar return null and a NULL gcn gives DBNull;
                    // both give the Int32.MinValue fallback.
                    if (gcn != null && gcn != DBNull.Value)
                    {
                        // The unboxing cast works only if the column comes back as a 32-bit int;
                        // any other type throws.
                        return (Int32)gcn;
                    }

                    return Int32.MinValue;
                }
            }
        }

        public string GetEncryptedLicenseKey(string productId)
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                // Returns null when the product has no license entry.
                var encryptedLicenseKey = triggerRepo.GetLicenseMasterEntry().WithProductId(productId).FirstOrDefault();
                return encryptedLicenseKey?.license_key;
            }
        }

        public string GetInstallConfiguration(string appName, string instanceName)
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                var result = triggerRepo
                    .GetConfigurationOptions()
                    .WithAppName(appName)
                    .WithInstanceName(instanceName)
                    .WithKeyName("InstallConfiguration")
                    .FirstOrDefault();
                // Returns null, not an empty string, when no option exists.
                return result?.OptionValue;
            }
        }

        public string GetDBSiteId()
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                var result = triggerRepo
                    .GetConfigurationOptions()
                    .WithAppName("API")
                    .WithInstanceName("NexusPLSR")
                    .WithKeyName("SiteId")
                    .FirstOrDefault();
                // Returns the stored site id as it is, or an empty string; nothing is generated or
                // written.
                return result != null ? result.OptionValue : string.Empty;
            }
        }

        public string GetSiteId()
        {
            // GetGcn returns Int32.MinValue on any failure, so the site id is then generated from
            // that value instead of stopping with an error, and is not stored.
            var gcn = GetGcn();
            return GetSiteId(gcn);
        }

        /// <summary>
        /// Compares the id generated from the licensed server name, database and gcn with the
        /// stored "SiteId" option. It writes the option only when they differ, ignoring case, and
        /// the gcn was read (not Int32.MinValue), and always returns the generated value.
        /// </summary>
        public string GetSiteId(int gcn)
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                var result = triggerRepo
                    .GetConfigurationOptions()
                    .WithAppName("API")
                    .WithInstanceName("NexusPLSR")
                    .WithKeyName("SiteId")
                    .FirstOrDefault();
                // A missing option becomes an empty string, so a generated id with a valid gcn
                // always differs from it and gets stored.
                var siteIdFromDb = result != null ? result.OptionValue : string.Empty;

                var apiDatabase = _settings.GetOrCreateSetting<IApiDatabase>(_volatileCache.InstanceName);
                _logger.Debug($"Using {apiDatabase.LicensedServerName}.{apiDatabase.Database}.{gcn} to generate siteId");
                // The id is generated from LicensedServerName, not ServerName, together with the
                // database name and the gcn.
                var siteId = _siteIdProvider.GenerateSiteId(apiDatabase.LicensedServerName, apiDatabase.Database, gcn).ToString();

                // For example, a stored "abc1" and a generated "ABC1" compare equal and nothing is
                // written. With gcn Int32.MinValue nothing is written whatever the values.
                if (gcn != Int32.MinValue && !siteId.Equals(siteIdFromDb, StringComparison.OrdinalIgnoreCase))
                {
                    _logger.Debug($"Calling m_DatabaseEngine.AddOrUpdateDatabaseConfigurationOption({"API"}," +
                                $"{"NexusPLSR"}, \"SiteId\", {siteId})");
                    // The write goes through AddOrUpdateDatabaseConfigurationOption, which
                    // resolves its own repository while this one is still open.
                    AddOrUpdateDatabaseConfigurationOption("API", "NexusPLSR", "SiteId", siteId);
                }
                return siteId;
            }
        }

        /// <summary>
        /// Generates the site id the same way as GetSiteId(int) but neither reads nor stores the
        /// option.
        /// </summary>
        public string GetNewSiteId(int gcn)
        {
            var apiDatabase = _settings.GetOrCreateSetting<IApiDatabase>(_volatileCache.InstanceName);
            return _siteIdProvider.GenerateSiteId(apiDatabase.LicensedServerName, apiDatabase.Database, gcn).ToString();
        }

        public string GetInstallId()
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                var result = triggerRepo
                    .GetConfigurationOptions()
                    .WithAppName("API")
                    .WithInstanceName("NexusPLSR")
                    .WithKeyName("InstallId")
                    .FirstOrDefault();
                // Returns an empty string when no InstallId option exists.
                return result != null ? result.OptionValue : string.Empty;
            }
        }

        public string GetSiteId(string serverName, string database, string userName, SecureString password)
        {
            // Reads the site id through the repository with explicit credentials instead of the
            // current instance's settings.
            return _databaseRepository.GetSiteId(serverName, database, userName, password);
        }

        public string GetAuthKey(string serverName, string database, string userName, SecureString password)
        {
            return _databaseRepository.GetAuthKey(serverName, database, userName, password);
        }

        /// <summary>
        /// Reads the gcn from the first sys_info row. A missing row, a null gcn and any exception
        /// all give Int32.MinValue, so callers cannot tell these cases apart.
        /// </summary>
        public int GetGcn()
        {
            try
            {
                using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
                {
                    var sysInfo = triggerRepo.GetSysInfo().Select(x => new { x.Gcn }).FirstOrDefault();
                    if (sysInfo == null)
                    {
                        // Thrown only to reach the catch below, which logs it and returns the
                        // fallback.
                        throw new Exception("Can't find sys_info in database");
                    }

                    return sysInfo.Gcn ?? Int32.MinValue;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return Int32.MinValue;
            }
        }

        /// <summary>
        /// Stores the chosen EHR FHIR URL for this application and the FHIR update service type,
        /// using the current instance's connection details.
        /// </summary>
        public void AddEhrFhirUrl(string selectedEhrFhirUrl)
        {
            try
            {
                var apiDatabase = _settings.GetOrCreateSetting<IApiDatabase>(_volatileCache.InstanceName);
                _databaseRepository.AddEhrFhirUrl(selectedEhrFhirUrl, apiDatabase.ServerName, apiDatabase.UserName,
                    _volatileCache.Get<SecureString>(apiDatabase), apiDatabase.Database, _installHelper.ApplicationName(), (int)ServiceType.FhirUpdateService);
            }
            catch (Exception exc)
            {
                _logger.Error(exc);
                // The bare throw rethrows after logging and keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Adds or updates one option in a single repository call, with no transaction and no
        /// delete, unlike UpdateConfigurationOptions. GetSiteId uses it to store a changed site id.
        /// </summary>
        public void AddOrUpdateDatabaseConfigurationOption(string appName, string instanceName, string keyName, string optionValue)
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                var configOption = new ConfigurationOption
                {
                    AppName = appName,
                    InstanceName = instanceName,
                    KeyName = keyName,
                    OptionValue = optionValue,
                    CreateTimestamp = DateTime.Now,
                    ModifyTimestamp = DateTime.Now
                };

                triggerRepo.AddOrUpdateDatabaseConfigurationOption(configOption);
            }
        }

        /// <summary>
        /// Returns the lowest user id, but never anything above -2013. For example, a lowest id of
        /// -5 gives -2013 and a lowest id of -2030 gives -2030. AddServiceUser subtracts one from
        /// this.
        /// </summary>
        public int GetMinServiceUserId()
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                var minUserId = triggerRepo.GetUsers().Min(x => x.UserId);
                // Only ids at or below -2014 count as service accounts already placed in the
                // reserved range; anything higher is replaced by -2013.
                if(minUserId <= -2014)
                {
                    return minUserId;
                }

                return -2013;
            }
        }

        public string GetInstallConfiguration(string serverName, string database, string userName, SecureString password)
        {
            // Reads the stored install configuration with explicit credentials, unlike the app and
            // instance overload above.
            return _databaseRepository.GetInstallConfiguration(serverName, database, userName, password);
        }

        /// <summary>
        /// Lists the data source names referenced by database storage, selected preference values
        /// and database pages, each paired with any stored connection string.
        /// </summary>
        public List<DSNDetail> GetDSNDetails()
        {
            var apiDatabase = _settings.GetOrCreateSetting<IApiDatabase>(_volatileCache.InstanceName);
            using (var sqlConnection = _database.OpenConnection(apiDatabase.ServerName, apiDatabase.UserName, _volatileCache.Get<SecureString>(apiDatabase), apiDatabase.Database))
            {
                var dSNDetailList = new List<DSNDetail>();
                // The left join looks up configuration options under app "API", instance "Nexus"
                // and key "DSN:" plus the name. A name without an option gets NULL in the second
                // column.
                using (var cmd = new SqlCommand(@"select DSN.[Name] as DSN,ConnectonString.Value as ConnectonString from (select connection_info as [Name] from storage where storage_type = 'database' and RTRIM(LTRIM(connection_info)) <> '' UNION select preference_list.preference_value as [Name] from preference_list left join preferences on preference_list.preference_id = preferences.preference_id where preferences.preference_id in (208, 306, 512, 708) and (preference_value is not null and RTRIM(LTRIM(preference_value)) <> '')  UNION select distinct[location] as [Name] from page where storage_type = 'database' AND delete_ind = 'N') as DSN left join (select option_value as [Value],[key_name] from configuration_options where [app_name] = 'API' and instance_name = 'Nexus' ) as ConnectonString on 'DSN:' + DSN.Name = ConnectonString.[key_name]", sqlConnection))
                {
                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            var dSNDetail = new DSNDetail
                            {
                                DSN = rdr.GetString(0),
                                ConnectionString = rdr.GetValue(1).ToString()
                            };
                            dSNDetailList.Add(dSNDetail);
                        }

                        return dSNDetailList;
                    }
                }
            }
        }

        public void DeleteNxmdPractices()
        {
            using (var triggerRepo = _container.GetInstance<IInstallerRepository>())
            {
                // The repository decides which practice records are deleted; this method passes no
                // filter.
                triggerRepo.DeleteNxmdPractices();
            }
        }
    }
}
