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

		public async Task<ActivationResult> SiteActivation(Guid siteId, int gcn, string clientName, string productName, string databaseName, string databaseServerName, string environment, string ehrVersion)
		{
			ehrVersion = ehrVersion.Substring(0, ehrVersion.LastIndexOf(".", StringComparison.Ordinal));

			var currentEnvironment = _currentEnvironment.GetCurrentEnvironment();
			var baseUri = currentEnvironment.AdminServiceUrl;

			var authKey = _siteActivationEngine.GetAuthKeyFromDatabase();

			if (string.IsNullOrWhiteSpace(authKey))
			{
				var activationResponse = await _siteActivationEngine.ActivateSite(new Uri(baseUri), siteId, gcn, clientName, productName);

				if (!activationResponse.IsSuccessful)
				{
					return activationResponse;
				}

				authKey = _siteActivationEngine.GetAuthKeyFromDatabase();

				return await UpdateSite(baseUri, siteId, productName, databaseName, databaseServerName, environment, ehrVersion, authKey);
			}

			return await UpdateSite(baseUri, siteId, productName, databaseName, databaseServerName, environment, ehrVersion, authKey);
		}

		private async Task<SiteUpdateResponse> UpdateSite(string baseUri, Guid siteId, string productName, string databaseName, string databaseServerName, string environment, string ehrVersion, string authKey)
		{
			return await _siteActivationEngine.UpdateSite(baseUri, authKey, productName, siteId, databaseName, databaseServerName, environment, ehrVersion);
		}
	}
}
