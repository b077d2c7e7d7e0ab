using System;

namespace GalraNo.Api.Nexus.ServiceManager.Common
{
    public interface ISiteIdProvider
    {
        /// <summary>
        /// The site id of a database: the same licensed server, database and GCN always give the
        /// same id.
        /// </summary>
        Guid GenerateSiteId(string licensedServerName, string database, int gcn);
    }
}
