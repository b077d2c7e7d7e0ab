/*
 * Coordinates site activation and related calls to the admin service, delegating the work to the
 * activation engine. SiteActivation activates the site only when no auth key is stored. Unless
 * that activation fails, it then sends a site update signed with the stored key. The other methods
 * pass site lookups, email, environment type and credential-flag updates to the engine. They also
 * expose reading, generating and deleting the stored auth key. Most calls read the admin URL from
 * the current environment each time they run.
 */
using GalraNo.Api.Nexus.ApiGateway.Models;
using GalraNo.Api.Nexus.Common.Engine;
using GalraNo.Api.Nexus.Common.Environments;
using GalraNo.Api.Nexus.Common.Models;
using System;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.Common.Manager
{
	public class SiteActivationManager : ISiteActivationManager
	{
		private readonly ISiteActivationEngine _siteActivationEngine;
		private readonly ICurrentEnvironment _currentEnvironment;

		public SiteActivationManager(ISiteActivationEngine siteActivationEngine, ICurrentEnvironment currentEnvironment)
		{
			_siteActivationEngine = siteActivationEngine;
			_currentEnvironment = currentEnvironment;
		}

		/// <summary>
		/// The product name sent with the calls whose callers name none.
		/// </summary>
		private const string SuiteManagerProductName = "SuiteManager";

		public async Task<ActivationResult> SiteActivation(Guid siteId, int gcn, string clientName, string productName, string databaseName, string databaseServerName, string environment, string environmentType, string ehrVersion, Guid? installId)
		{
			ehrVersion = ehrVersion.Substring(0, ehrVersion.LastIndexOf(".", StringComparison.Ordinal));

			var currentEnvironment = _currentEnvironment.GetCurrentEnvironment();
			var baseUri = currentEnvironment.AdminServiceUrl;

			var authKey = _siteActivationEngine.GetAuthKeyFromDatabase();

			// A missing or blank stored key sends the site through activation before the update.
			if (string.IsNullOrWhiteSpace(authKey))
			{
				// new Uri throws UriFormatException if the environment's admin URL is not a valid
				// absolute URI.
				var activationResponse = await _siteActivationEngine.ActivateSite(new Uri(baseUri), siteId, gcn, clientName, productName, environmentType, installId);

				if (!activationResponse.IsSuccessful)
				{
					// On failure, the activation result is returned unchanged and no site update
					// is sent.
					return activationResponse;
				}

				// The key is read again from the database rather than taken from the activation
				// response, so the update is signed with the key stored after activation.
				authKey = _siteActivationEngine.GetAuthKeyFromDatabase();

				return await UpdateSite(baseUri, siteId, productName, databaseName, databaseServerName, environment, ehrVersion, authKey);
			}

			// Callers get a SiteUpdateResponse from both branches, and the bare activation result
			// only when activation fails.
			return await UpdateSite(baseUri, siteId, productName, databaseName, databaseServerName, environment, ehrVersion, authKey);
		}

		public async Task<SiteModel> GetSiteById(Guid siteId, string authKey)
		{
			return await _siteActivationEngine.GetSite(_currentEnvironment.GetCurrentEnvironment().AdminServiceUrl, authKey, SuiteManagerProductName, siteId);
		}

		public async Task<bool> SetClientEmail(Guid siteId, string authKey, string productName, string email)
		{
			return await _siteActivationEngine.SetClientEmail(_currentEnvironment.GetCurrentEnvironment().AdminServiceUrl, authKey, productName, siteId, email);
		}

		/// <summary>
		/// Unlike the other calls, this one takes the admin service URL from the caller instead of
		/// from the current environment.
		/// </summary>
		public async Task UpdateEnvironmentType(string adminServiceUrl, string authKey, string productName, Guid siteId, string environmentType)
		{
			await _siteActivationEngine.UpdateEnvironmentType(adminServiceUrl, authKey, productName, siteId, environmentType);
		}

		/// <summary>
		/// Signed with the auth key stored by the activation.
		/// </summary>
		public async Task UpdateIsServiceAccountCredentialValidFlag(Guid siteId, string productName, bool? isServiceAccountCredentialValid)
		{
			var authKey = _siteActivationEngine.GetAuthKeyFromDatabase();

			await _siteActivationEngine.UpdateIsServiceAccountCredentialValidFlag(_currentEnvironment.GetCurrentEnvironment().AdminServiceUrl, authKey, productName, siteId, isServiceAccountCredentialValid);
		}

		public string GetAuthorizationKey()
		{
			return _siteActivationEngine.GetAuthKeyFromDatabase();
		}

		public void GenerateAndAddAuthorizationKey()
		{
			_siteActivationEngine.GenerateAndAddAuthKeyToDatabase();
		}

		public void DeleteAuthorizationKey()
		{
			_siteActivationEngine.DeleteAuthKeyFromDatabase();
		}

		private async Task<SiteUpdateResponse> UpdateSite(string baseUri, Guid siteId, string productName, string databaseName, string databaseServerName, string environment, string ehrVersion, string authKey)
		{
			return await _siteActivationEngine.UpdateSite(baseUri, authKey, productName, siteId, databaseName, databaseServerName, environment, ehrVersion);
		}
	}
}
