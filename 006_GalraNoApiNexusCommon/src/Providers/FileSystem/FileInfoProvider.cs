/*
 * Wraps a FileInfo and exposes its access control list, both explicit and inherited rules, with
 * identities given as security identifiers.
 */
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace GalraNo.Api.Nexus.Common.Providers.FileSystem
{
    public class FileInfoProvider : IFileInfoProvider
    {
        private readonly FileInfo _fileInfo;

        public FileInfoProvider(FileInfo fileInfo)
        {
            _fileInfo = fileInfo;
        }

        public AuthorizationRuleCollection GetAccessRules()
        {
            // Returns null when no FileInfo was wrapped.
            return _fileInfo?.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));
        }
    }
}
