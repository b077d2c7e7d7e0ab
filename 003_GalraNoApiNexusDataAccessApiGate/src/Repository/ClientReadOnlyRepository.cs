/*
 * Reads clients through the read-only context. The static queries take an IQueryable so the
 * writable repository runs the same lookups against its own context, and the instance methods feed
 * them the Clients set.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.DataContext;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;
using System;
using System.Linq;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
    public class ClientReadOnlyRepository : IClientReadOnlyRepository
    {
        private ApiGatewayReadOnlyDataContext _context;
        public ClientReadOnlyRepository(ApiGatewayReadOnlyDataContext context)
        {
            _context = context;
        }

        public static IQueryable<Client> GetClients(IQueryable<Client> clients)
        {
            return clients;
        }
        public IQueryable<Client> GetClients()
        {
            return GetClients(_context.Clients);
        }
        public static Client GetClient(IQueryable<Client> clients, string companyNumber)
        {
            // FirstOrDefault returns null when no client has the company number; if several match,
            // one of them is returned with no order applied.
            return clients.Where( a => a.CompanyNumber == companyNumber ).FirstOrDefault();
        }
        public Client GetClient(string companyNumber)
        {
            return GetClient(_context.Clients,companyNumber);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clears the field after disposing so a second call is a no-op.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (_context != null)
            {
                _context.Dispose();
                _context = null;
            }
        }
    }
}
