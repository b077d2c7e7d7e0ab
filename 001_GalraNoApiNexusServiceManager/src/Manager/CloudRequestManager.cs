using System;
using System.Net.Http;
using System.Threading.Tasks;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Engine;

namespace GalraNo.Api.Nexus.ServiceManager.Manager
{
    /// <summary>
    /// Sends a request to the cloud signed with the site's auth key, as MgmtApiClient does.
    /// </summary>
    public class CloudRequestManager : ICloudRequestManager
    {
        private readonly ICloudAuthorizationSigGeneratorEngine _cloudAuthEngine;
        private readonly ILogger _logger;

        public CloudRequestManager(ICloudAuthorizationSigGeneratorEngine cloudAuthEngine, ILogger logger)
        {
            _cloudAuthEngine = cloudAuthEngine;
            _logger = logger;
        }

        /// <summary>
        /// The response comes back whatever its status, with its content read, for the caller to
        /// inspect.
        /// </summary>
        public async Task<HttpResponseMessage> GetCloudAuthorizationResponse(string url, HttpMethod method, string siteId)
        {
            // The headers sign this exact URL and method.
            var headers = _cloudAuthEngine.GenerateAuthHeaders(url, method.Method, siteId);
            if (headers == null)
            {
                throw new Exception("Unable to generate auth headers.");
            }

            using (var client = new HttpClient())
            using (var request = new HttpRequestMessage(method, url))
            {
                foreach (var pair in headers)
                {
                    request.Headers.Add(pair.Key, pair.Value);
                }

                _logger.Info($"Calling {method.Method} {url}");
                return await client.SendAsync(request).ConfigureAwait(false);
            }
        }
    }
}
