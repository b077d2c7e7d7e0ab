/*
 * Returns a file's access rules, its ACL entries, behind an interface.
 */
using System.Security.AccessControl;

namespace GalraNo.Api.Nexus.Common.Providers.FileSystem
{
    public interface IFileInfoProvider
    {
        AuthorizationRuleCollection GetAccessRules();
    }
}
