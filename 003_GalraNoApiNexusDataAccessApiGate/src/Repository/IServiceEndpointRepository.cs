/*
 * Manages relay endpoint records. It looks them up by host or by site, the latter sync or async,
 * adds or updates them, and removes one endpoint by site, host and port or every endpoint on a
 * host. It is not disposable.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
    public interface IServiceEndpointRepository
    {
        void RemoveByHostName(string relayHostName);

        IEnumerable<RelayServiceEndpoint> GetByHostName(string relayHostName);

        void AddOrUpdate(RelayServiceEndpoint request);

        void Remove(Guid siteId, string relayHost, int relayPort);

        RelayServiceEndpoint GetBySiteId(Guid siteId);

        Task<RelayServiceEndpoint> GetBySiteIdAsync(Guid siteId);
    }
}
