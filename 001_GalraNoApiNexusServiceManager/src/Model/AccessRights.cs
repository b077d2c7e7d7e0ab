using System.Collections.Generic;

namespace GalraNo.Api.Nexus.ServiceManager.Model
{
    /// <summary>
    /// The running API's report (/_api/access-rights) on the account it runs under.
    /// </summary>
    public class AccessRights
    {
        public bool IsAdministrator { get; set; }
        public bool IsConnectionAvailable { get; set; }
        /// <summary>
        /// Document locations the account can't read and write.
        /// </summary>
        public List<string> RestrictedPaths { get; set; }
    }
}
