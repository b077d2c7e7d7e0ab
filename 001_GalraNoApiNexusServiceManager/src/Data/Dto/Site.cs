/*
 * Plain data holder pairing site and client ids with a server name, database name and relay-client
 * string.
 */
using System;

namespace GalraNo.Api.Nexus.ServiceManager.Data.Dto
{
    public class Site
    {
        public Guid SiteId { get; set; }
        public Guid ClientId { get; set; }
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string ActiveRelayClient { get; set; }
    }
}
