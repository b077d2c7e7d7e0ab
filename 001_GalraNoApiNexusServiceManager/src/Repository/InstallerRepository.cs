/*
 * Reads and writes the installer database through one EF Core InstallerContext, which the
 * repository owns and disposes. Get methods return IQueryable, so callers' filters run as SQL when
 * the results are enumerated. Public methods that add or change tracked rows call SaveChanges
 * before returning. ActivateServiceUser, DeactivateServiceUser and DeleteNxmdPractices instead use
 * ExecuteUpdate or ExecuteDelete, which hit the database at once and bypass the change tracker.
 * Rows made here for service accounts, groups and preferences record user 0 as creator and
 * modifier.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using GalraNo.Api.Nexus.ServiceManager.Data.Context;
using GalraNo.Api.Nexus.ServiceManager.Data.Dto;
using GalraNo.Api.Nexus.ServiceManager.Data.Model;
using GalraNo.Api.Nexus.ServiceManager.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Repository
{
    /// <summary>
    /// IInstallerRepository over the EF Core InstallerContext; every write is saved at once.
    /// </summary>
    public class InstallerRepository : IInstallerRepository
    {
        /// <summary>
        /// The name DatabaseEngine.ActivateServiceUser looks the service account group up by.
        /// </summary>
        private const string ServiceAccountsGroupName = "Service Accounts";

        /// <summary>
        /// The gperms rows a service account group holds, by seqno. The EHR's permission catalogue is
        /// not in this code; the group gets the API product's permission.
        /// </summary>
        private static readonly string[] ServiceAccountPermissions = { "API" };

        /// <summary>
        /// The user_pref items that make a user's login default to one enterprise and practice.
        /// </summary>
        private const string DefaultEnterpriseItem = "DefaultEnterprise";
        private const string DefaultPracticeItem = "DefaultPractice";

        /// <summary>
        /// One context serves the repository's whole lifetime, so entities read by one query stay
        /// tracked and can be changed and saved by a later call.
        /// </summary>
        private readonly InstallerContext _context;

        public InstallerRepository(InstallerContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Deferred: nothing runs until the query is enumerated, and enumerating after Dispose
        /// fails.
        /// </summary>
        public IQueryable<LicenseMasterEntry> GetLicenseMasterEntry() => _context.LicenseMasterEntry;

        public IQueryable<Data.Model.LicenseDetail> GetLicenseDetails() => _context.LicenseDetails;

        public IQueryable<SysInfo> GetSysInfo() => _context.SysInfos;

        public IQueryable<ConfigurationOption> GetConfigurationOptions() => _context.ConfigurationOptions;

        public void AddOrUpdateDatabaseConfigurationOption(ConfigurationOption configurationOption)
        {
            // Find takes the composite key values and checks tracked entities before querying the
            // database.
            var existing = _context.ConfigurationOptions.Find(configurationOption.AppName, configurationOption.InstanceName, configurationOption.KeyName);
            if (existing == null)
            {
                _context.ConfigurationOptions.Add(configurationOption);
            }
            else
            {
                // Only the value and modifier fields change; the row's creation fields stay as
                // stored.
                existing.OptionValue = configurationOption.OptionValue;
                existing.ModifiedBy = configurationOption.ModifiedBy;
                existing.ModifyTimestamp = configurationOption.ModifyTimestamp;
            }

            _context.SaveChanges();
        }

        public IQueryable<Data.Model.Version> GetVersions() => _context.Versions;

        public void RemoveConfigurationOptions(ConfigurationOption configurationOption)
        {
            // Remove starts tracking an untracked entity as deleted. The row is deleted by key,
            // and a key with no row makes SaveChanges fail.
            _context.ConfigurationOptions.Remove(configurationOption);
            _context.SaveChanges();
        }

        public IQueryable<Enterprise> GetEnterprises() => _context.Enterprise;

        public IQueryable<Practice> GetPractices() => _context.Practice;

        /// <summary>
        /// Projected in SQL to UserDto, so only these columns are read and the results are not
        /// tracked. Only delete_ind "Y" counts as deleted; any other value, null included, does
        /// not.
        /// </summary>
        public IQueryable<UserDto> GetUsers() => _context.UserMasterEntry.Select(u => new UserDto
        {
            UserId = u.user_id,
            LoginId = u.login_id,
            EmailLoginId = u.email_login_id,
            Password = u.password,
            IsDeleted = u.delete_ind == "Y"
        });

        public IQueryable<InterfacePractice> GetInterfacePractices() => _context.InterfacePractices;

        public void AddOid(InterfacePractice oid)
        {
            // Adding a row whose key already exists fails, either here if that key is tracked or
            // later in SaveChanges.
            _context.InterfacePractices.Add(oid);
            _context.SaveChanges();
        }

        public IQueryable<NxmdEnterprise> GetNxmdEnterprises() => _context.NxmdEnterprises;

        public void AddOrUpdateNxmdEnterprise(NxmdEnterprise nxmdEnterprise)
        {
            var existing = _context.NxmdEnterprises.Find(nxmdEnterprise.nx_enterprise_id);
            if (existing == null)
            {
                _context.NxmdEnterprises.Add(nxmdEnterprise);
            }
            else
            {
                // The creator stays as first written; everything else takes the new values.
                nxmdEnterprise.nx_created_by = existing.nx_created_by;
                nxmdEnterprise.create_timestamp = existing.create_timestamp;
                // SetValues copies every same-named property onto the tracked row, nulls included,
                // so fields the caller left empty overwrite the stored ones.
                _context.Entry(existing).CurrentValues.SetValues(nxmdEnterprise);
            }

            _context.SaveChanges();
        }

        public IQueryable<NxmdPractices> GetNxmdPractices() => _context.NxmdPractices;

        public void AddOrUpdateNxmdPractices(NxmdPractices nxmdPractice)
        {
            // Find is given practice id, creator and modifier, and only a row matching all three
            // counts as existing. For such a row only create_timestamp is kept before the new
            // values are copied over.
            var existing = _context.NxmdPractices.Find(nxmdPractice.nx_practice_id, nxmdPractice.nx_created_by, nxmdPractice.nx_modified_by);
            if (existing == null)
            {
                _context.NxmdPractices.Add(nxmdPractice);
            }
            else
            {
                nxmdPractice.create_timestamp = existing.create_timestamp;
                _context.Entry(existing).CurrentValues.SetValues(nxmdPractice);
            }

            _context.SaveChanges();
        }

        public void DeleteNxmdPractices()
        {
            // Deletes every row of the table in one statement at once, without SaveChanges.
            // Entities already tracked stay in the tracker as if they were still present.
            _context.NxmdPractices.ExecuteDelete();
        }

        public int AddUser(UserMasterEntry user)
        {
            _context.UserMasterEntry.Add(user);
            _context.SaveChanges();
            // Read after SaveChanges, so a key the database generates is already filled in.
            return user.user_id;
        }

        public void ActivateServiceUser(int userId, string password)
        {
            // Runs one UPDATE at once, and tracked copies of the row are not refreshed. Setting
            // delete_ind to N undoes DeactivateServiceUser, and an unknown id changes nothing.
            _context.UserMasterEntry.Where(u => u.user_id == userId).ExecuteUpdate(s => s
                .SetProperty(u => u.password, password)
                .SetProperty(u => u.delete_ind, "N")
                .SetProperty(u => u.modified_by, 0)
                .SetProperty(u => u.modify_timestamp, DateTime.Now));
        }

        public IQueryable<SecurityGroup> GetSecurityGroups() => _context.SecurityGroups;

        public SecurityGroup CreateSecurityGroup(string enterpriseId, string practiceId, int groupId)
        {
            // The caller supplies group_id, and the row is returned after SaveChanges.
            var securityGroup = new SecurityGroup
            {
                enterprise_id = enterpriseId,
                practice_id = practiceId,
                group_id = groupId,
                group_name = ServiceAccountsGroupName,
                description = "Patient API service accounts",
                created_by = 0,
                modified_by = 0
            };
            _context.SecurityGroups.Add(securityGroup);
            _context.SaveChanges();
            return securityGroup;
        }

        public void CreateGroupPermissions(int groupId)
        {
            // seqno is 1-based and follows the array order, so the single entry gives one row:
            // seqno 1 with info API.
            for (var seqno = 1; seqno <= ServiceAccountPermissions.Length; seqno++)
            {
                _context.GroupPermissions.Add(new GroupPermission
                {
                    group_id = groupId,
                    seqno = seqno,
                    info = ServiceAccountPermissions[seqno - 1],
                    created_by = 0,
                    modified_by = 0
                });
            }

            _context.SaveChanges();
        }

        /// <summary>
        /// Brings an existing group's rows to the service account permissions: missing rows are
        /// added and changed ones rewritten.
        /// </summary>
        public void UpdateGroupPermissions(int groupId)
        {
            // The rows are loaded into memory and tracked, so the edits below are saved by the one
            // SaveChanges. Rows with a seqno beyond the list are left as they are: a group holding
            // seqno 1 "X" and 2 "Y" ends with 1 "API" and 2 "Y".
            var permissions = _context.GroupPermissions.Where(p => p.group_id == groupId).ToList();
            for (var seqno = 1; seqno <= ServiceAccountPermissions.Length; seqno++)
            {
                var permission = permissions.FirstOrDefault(p => p.seqno == seqno);
                if (permission == null)
                {
                    _context.GroupPermissions.Add(new GroupPermission
                    {
                        group_id = groupId,
                        seqno = seqno,
                        info = ServiceAccountPermissions[seqno - 1],
                        created_by = 0,
                        modified_by = 0
                    });
                }
                else if (permission.info != ServiceAccountPermissions[seqno - 1])
                {
                    permission.info = ServiceAccountPermissions[seqno - 1];
                    permission.modified_by = 0;
                }
            }

            _context.SaveChanges();
        }

        public void AddOrUpdateUserGroupXref(UserGroupXref userGroupXref)
        {
            // Both columns are the key, so an existing row already says the same thing.
            if (_context.UserGroupXrefs.Find(userGroupXref.user_id, userGroupXref.group_id) == null)
            {
                _context.UserGroupXrefs.Add(userGroupXref);
                _context.SaveChanges();
            }
        }

        /// <summary>
        /// Both preferences go through the helper unsaved and are written by this one SaveChanges,
        /// which on a relational provider runs in a single transaction.
        /// </summary>
        public void AddOrUpdateLoginDefaults(int newUserId, string enterprise, string practice)
        {
            AddOrUpdateUserPreference(newUserId, enterprise, practice, DefaultEnterpriseItem, enterprise);
            AddOrUpdateUserPreference(newUserId, enterprise, practice, DefaultPracticeItem, practice);
            _context.SaveChanges();
        }

        private void AddOrUpdateUserPreference(int userId, string enterprise, string practice, string itemName, string itemValue)
        {
            // Find also returns a row added earlier in this context but not yet saved, so
            // repeating an item before saving updates it rather than adding it twice.
            var preference = _context.UserPreferences.Find(enterprise, practice, userId, itemName);
            if (preference == null)
            {
                _context.UserPreferences.Add(new UserPreference
                {
                    enterprise_id = enterprise,
                    practice_id = practice,
                    user_id = userId,
                    item_name = itemName,
                    item_value = itemValue,
                    created_by = 0,
                    create_timestamp = DateTime.Now,
                    modified_by = 0,
                    modify_timestamp = DateTime.Now
                });
            }
            else
            {
                preference.item_value = itemValue;
                preference.modified_by = 0;
                preference.modify_timestamp = DateTime.Now;
            }
        }

        public void AddOrUpdateLicenseDetail(Data.Model.LicenseDetail licenseDetail)
        {
            // All three fields, limit_value included, form the lookup, so a changed limit_value
            // adds a new row. A found row only gets its modifier fields updated.
            var existing = _context.LicenseDetails.Find(licenseDetail.product_id, licenseDetail.limit_id, licenseDetail.limit_value);
            if (existing == null)
            {
                _context.LicenseDetails.Add(licenseDetail);
            }
            else
            {
                existing.modified_by = licenseDetail.modified_by;
                existing.modify_timestamp = licenseDetail.modify_timestamp;
            }

            _context.SaveChanges();
        }

        public void DeleteLicenseDetail(Data.Model.LicenseDetail licenseDetail)
        {
            _context.LicenseDetails.Remove(licenseDetail);
            _context.SaveChanges();
        }

        public void DeactivateServiceUser(int userId)
        {
            // A soft delete: the row stays, marked deleted; an unknown id changes nothing.
            _context.UserMasterEntry.Where(u => u.user_id == userId).ExecuteUpdate(s => s
                .SetProperty(u => u.delete_ind, "Y")
                .SetProperty(u => u.modified_by, 0)
                .SetProperty(u => u.modify_timestamp, DateTime.Now));
        }

        /// <summary>
        /// Saves a licence read from this repository (tracked) or a new one.
        /// </summary>
        public void SaveLicense(LicenseMasterEntry license)
        {
            // Detached means the licence was not read through this context, so it is added. A
            // tracked licence needs only SaveChanges to write its changes, and a detached licence
            // whose key already exists fails on insert.
            if (_context.Entry(license).State == EntityState.Detached)
            {
                _context.LicenseMasterEntry.Add(license);
            }

            _context.SaveChanges();
        }

        public string GetServerName()
        {
            // EF Core maps a scalar query's column named Value, hence the alias. AsEnumerable
            // makes FirstOrDefault run on the returned rows instead of being folded into the SQL,
            // and null comes back when no row is returned.
            return _context.Database.SqlQueryRaw<string>("SELECT @@SERVERNAME AS [Value]").AsEnumerable().FirstOrDefault();
        }

        public void UpdateUser(UserMasterEntry user)
        {
            // Update marks every column modified and attaches a detached entity. It throws if a
            // different instance with the same key is already tracked.
            _context.UserMasterEntry.Update(user);
            _context.SaveChanges();
        }

        /// <summary>
        /// Users named in an APIUSER licence row, whose limit_value holds the user id.
        /// </summary>
        public IQueryable<ApiUsers> GetLicensedApiUsers()
        {
            // The join compares limit_value with the user id as text, so limit_value "1042"
            // matches user 1042. A row holding anything else matches no user and is left out.
            return from licenseDetail in _context.LicenseDetails
                   join user in _context.UserMasterEntry on licenseDetail.limit_value equals user.user_id.ToString()
                   where licenseDetail.limit_id == "APIUSER"
                   select new ApiUsers
                   {
                       ProductId = licenseDetail.product_id,
                       UserId = user.user_id,
                       FirstName = user.first_name,
                       LastName = user.last_name,
                       EmailLoginId = user.email_login_id
                   };
        }

        public UserMasterEntry GetUser(string loginId, string enterpriseId, string practiceId)
        {
            // Returns null when no user matches. With several matches, which row comes back is not
            // ordered.
            return _context.UserMasterEntry.FirstOrDefault(u => u.login_id == loginId && u.enterprise_id == enterpriseId && u.practice_id == practiceId);
        }

        public void DeactivateEnterpriseApiServiceUser(int serviceAccountUserId)
        {
            // The same soft delete as DeactivateServiceUser.
            DeactivateServiceUser(serviceAccountUserId);
        }

        public void Dispose()
        {
            // Disposes the shared context, so every IQueryable handed out earlier stops working.
            _context.Dispose();
        }
    }
}
