/*
 * Keeps the stored SmartStyleUrl option in step with the URL of the current environment.
 * UpdateSmartStyleUrl reads both values, and when they differ it logs the new value and writes it
 * through the engine.
 */
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.Engine;
using GalraNo.Api.Nexus.Common.Environments;

namespace GalraNo.Api.Nexus.Common.Manager
{
	public class SmartStyleUrlManager : ISmartStyleUrlManager
	{
		private readonly ILogger _logger;
		private readonly ISmartStyleUrlEngine _smartStyleUrlEngine;
		private readonly ICurrentEnvironment _currentEnvironment;

		public SmartStyleUrlManager(ILogger logger, ISmartStyleUrlEngine smartStyleUrlEngine, ICurrentEnvironment currentEnvironment)
		{
			_logger = logger;
			_smartStyleUrlEngine = smartStyleUrlEngine;
			_currentEnvironment = currentEnvironment;
		}

		public void UpdateSmartStyleUrl()
		{
			var existingSmartStyleUrl = _smartStyleUrlEngine.GetSmartStyleUrl();

			var newSmartStyleUrl = _currentEnvironment.GetCurrentEnvironment().SmartStyleUrl;

			// String equality here is ordinal and case-sensitive, so a change of case alone still
			// causes a write. Two nulls count as equal.
			if (existingSmartStyleUrl == newSmartStyleUrl)
			{
				return;
			}

			_logger.Info("Updating SmartStyleUrl configuration option to '" + newSmartStyleUrl + "'");

			_smartStyleUrlEngine.SetSmartStyleUrl(newSmartStyleUrl);
		}
	}
}
