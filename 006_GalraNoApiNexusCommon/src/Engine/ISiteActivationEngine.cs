/*
 * Site registration calls for one site id. Activation takes a Uri base, gcn, client, product,
 * environment type and an optional install id. Updates, reads, the client email and flag changes
 * take a string base URI, auth key and product name. It also reads, creates and deletes the auth
 * key held in the database.
 */
using System;
using System.Threading.Tasks;
using GalraNo.Api.Nexus.ApiGateway.Models;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Engine
{
    public interface ISiteActivationEngine
    {
        Task<SiteActivationResponse> ActivateSite(Uri baseUri, Guid siteId, int gcn, string clientName, string productName, string environmentType, Guid? installId);
        Task<SiteUpdateResponse> UpdateSite(string baseUri, string authKey, string productName, Guid siteId, string databaseName, string databaseServerName, string environment, string ehrVersion);
        Task<SiteModel> GetSite(string baseUri, string authKey, string productName, Guid siteId);
        Task<bool> SetClientEmail(string baseUri, string authKey, string productName, Guid siteId, string email);
        Task UpdateEnvironmentType(string baseUri, string authKey, string productName, Guid siteId, string environmentType);
        Task UpdateIsServiceAccountCredentialValidFlag(string baseUri, string authKey, string productName, Guid siteId, bool? isServiceAccountCredentialValid);
        string GetAuthKeyFromDatabase();
        string GenerateAndAddAuthKeyToDatabase();
        void DeleteAuthKeyFromDatabase();
    }
}
