/*
 * Reads and writes clients through the writable context, reusing the read-only repository's static
 * queries. SaveClient upserts by company number and AddClient inserts the given entity; both save
 * immediately.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.DataContext;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;
using System;
using System.Linq;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
    public class ClientWritableRepository : IClientWritableRepository
    {
        private ApiGatewayWritableDataContext _context;
        public ClientWritableRepository( ApiGatewayWritableDataContext context )
        {
            _context = context; 
        }
        public IQueryable<Client> GetClients()
        {
            return ClientReadOnlyRepository.GetClients(_context.Clients);
        }
        public Client GetClient(string companyNumber)
        {
            return ClientReadOnlyRepository.GetClient(_context.Clients, companyNumber);
        }
        public Client SaveClient(Client client)
        {
            // The company number is the match key; the incoming ClientId is ignored, and if
            // several rows match, one of them is updated.
            var updatedClient = _context.Clients.Where( a => a.CompanyNumber == client.CompanyNumber ).FirstOrDefault();
            if ( updatedClient == null )
            {
                // A new row gets a fresh random ClientId and its creation fields set here; an
                // existing row keeps its ClientId and creation fields.
                updatedClient = new Client() { ClientId = Guid.NewGuid(), CompanyNumber = client.CompanyNumber, CreatedBy = Guid.Empty, CreateTimestamp = DateTime.Now };
                _context.Clients.Add(updatedClient);
            }
            updatedClient.CompanyName = client.CompanyName;
            updatedClient.Enabled = client.Enabled;
            updatedClient.ModifiedBy = Guid.Empty;
            // Timestamps come from DateTime.Now, the server's local time.
            updatedClient.ModifyTimestamp = DateTime.Now;
            
            _context.SaveChanges();
            return updatedClient;
        }
        /// <summary>
        /// Unlike SaveClient, this inserts ClientId and the audit fields exactly as the caller set
        /// them.
        /// </summary>
        public void AddClient(Client client)
        {
            _context.Clients.Add(client);
            _context.SaveChanges();
        }
        #region Clean up methods
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose(bool disposing)
        {
            if (_context != null)
            {
                _context.Dispose();
                _context = null;
            }
        }
        #endregion
    }
}
