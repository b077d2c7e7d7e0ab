/*
 * Confirms that the management API answers an HTTP GET on its /datetime/utcnow path with 200 OK,
 * using the base URL from the MgmtApiUrl app setting. An empty or missing setting makes the
 * configuration invalid. Each run opens the provider's HTTP client, sends one request and closes
 * the client in a finally block. Dispose releases the provider itself.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using GalraNo.Api.Nexus.Common.Providers;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Checks
{
    public class ManagementApiAccessCheck : ServiceCheck
    {
        private IHttpClientProvider _httpClientProvider;
        public ManagementApiAccessCheck(IServiceCheckManager serviceCheckManager
            , IServiceCheckHelper serviceCheckHelper
            , ILogger logger
            , IHttpClientProvider httpClientProvider
            , IConfigurationManagerProvider configurationManagerProvider)
            : base(serviceCheckManager
                , serviceCheckHelper
                , logger)
        {
            _httpClientProvider = httpClientProvider;

            try
            {
                // The empty default, like the null left by the catch below, makes
                // IsConfigurationValid false when the setting is absent.
                ManagementApiBaseUrl = configurationManagerProvider.GetAppSettingWithDefault("MgmtApiUrl", "");
            }
            catch (Exception exception)
            {
                LogError($"Could not properly construct {GetType().Name}", exception);
            }
        }

        private string ManagementApiBaseUrl { get; set; }
        public override IReadOnlyCollection<ServiceCheckDependency> Dependencies => new[]
        {
            new ServiceCheckDependency(typeof(InternetCheck), null)
        };

        public override bool IsConfigurationValid => !string.IsNullOrWhiteSpace(ManagementApiBaseUrl);
        public override int ErrorInterval => 30;

        public override async Task Execute()
        {
            var url = ManagementApiBaseUrl + "/datetime/utcnow";
            try
            {
                if (!CanPerformCheck())
                    return;

                _httpClientProvider.OpenHttpClient();

                var response = await _httpClientProvider.GetAsync(url);
                // Only 200 counts. A null response or any other status, including other 2xx codes,
                // is reported as an error, and the status text is empty when there was no
                // response.
                if (response?.StatusCode == HttpStatusCode.OK)
                {
                    ReportSuccess($"Management API is available");
                    return;
                }

                ReportError($"Management API at '{url}' is not available (status code '{response?.StatusCode}')");
            }
            catch (Exception exception)
            {
                ReportError("Failed to complete management API check", exception);
            }
            finally
            {
                // Runs on every path, including the early return taken before the client was
                // opened.
                _httpClientProvider.CloseHttpClient();
            }
        }

        public override void ProcessException(Exception exception)
        {
        }

        protected override void Dispose(bool disposing)
        {
            // Nulling the field makes a repeated Dispose do nothing.
            if (_httpClientProvider != null)
            {
                _httpClientProvider.Dispose();
                _httpClientProvider = null;
            }
        }
    }
}
