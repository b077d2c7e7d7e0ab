/*
 * Lists service users for a site and gcn, changes one user's status with string progress reports
 * and an optional new user id, checks login defaults asynchronously, and fetches a service account
 * for an enterprise and practice.
 */
using GalraNo.Api.Nexus.ServiceManager.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.ServiceManager.Manager
{
    public interface IServiceUserManager
    {
        List<ServiceUser> GetServiceUsers(string siteId, int gcn);

        ServiceAccount UpdateServiceUserStatus(ServiceUser user, string siteId, int gcn,
            IProgress<string> progress, int? newUserId = null);

        Task<bool> GetLoginDefaults(string loginId, string passwordHash);

        ServiceAccount GetServiceAccount(string enterpriseId, string practiceId);
    }
}
