/*
 * Contract for activating a site and reading or updating its details by site id, plus getting,
 * generating and deleting an authorization key; several calls take that key as authKey.
 */
using System;
using System.Threading.Tasks;
using GalraNo.Api.Nexus.ApiGateway.Models;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Manager
{
	public interface ISiteActivationManager
	{
		/// <summary>
		/// installId is nullable, so activation can run without one.
		/// </summary>
		Task<ActivationResult> SiteActivation(Guid siteId, int gcn, string clientName, string productName, string databaseName, string databaseServerName, string environment, string environmentType, string ehrVersion, Guid? installId);
		Task<SiteModel> GetSiteById(Guid siteId, string authKey);
		Task<bool> SetClientEmail(Guid siteId, string authKey, string productName, string email);
		Task UpdateEnvironmentType(string adminServiceUrl, string authKey, string productName, Guid siteId, string environmentType);
		/// <summary>
		/// The flag is a nullable bool, which allows a third, unknown value besides true and false.
		/// </summary>
		Task UpdateIsServiceAccountCredentialValidFlag(Guid siteId, string productName, bool? isServiceAccountCredentialValid);
		string GetAuthorizationKey();
		void GenerateAndAddAuthorizationKey();
		void DeleteAuthorizationKey();
	}
}
