using System;
using System.Security.Cryptography;
using System.Text;

namespace GalraNo.Api.Nexus.ServiceManager.Common
{
    public class SiteIdProvider : ISiteIdProvider
    {
        /// <summary>
        /// The MD5 hash (16 bytes, the size of a Guid) of "licensedServerName.database.gcn" in lower
        /// case, as server and database names are not case sensitive.
        /// </summary>
        public Guid GenerateSiteId(string licensedServerName, string database, int gcn)
        {
            using (var md5 = MD5.Create())
            {
                var bytes = Encoding.UTF8.GetBytes($"{licensedServerName}.{database}.{gcn}".ToLowerInvariant());
                return new Guid(md5.ComputeHash(bytes));
            }
        }
    }
}
