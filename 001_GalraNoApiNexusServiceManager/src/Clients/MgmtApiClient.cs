/*
 * Calls the management service over HTTP for a site. It looks up the product version to install,
 * sets the active relay server, fetches the service's UTC time, deactivates a site, and sends and
 * verifies email one-time codes. Every method reads the base URL from the current environment at
 * call time, builds its route with UrlUtility.Combine, attaches generated headers and disposes a
 * fresh HttpClient afterwards. Site-bound headers come from the cloud engine, internal headers are
 * used for the code routes, and the time route sends none. The methods fail differently: the
 * version lookup returns errors inside its result and the deactivation throws on a bad status. The
 * others report a bad status as false or null but can still throw on invalid arguments or missing
 * headers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GalraNo.Api.Common.Utils;
using GalraNo.Api.Nexus.Common.Authorization;
using GalraNo.Api.Nexus.Common.Environments;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Engine;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.ServiceManager.Clients
{
    /// <summary>
    /// Client for making calls to the Nexus Management API
    /// </summary>
    public class MgmtApiClient : IMgmtApiClient
    {
        /// <summary>
        /// Shared by every method for debug, info and error logging; no method keeps any other
        /// state between calls.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Produces the site-bound headers for the version, relay and deactivation routes from the
        /// exact URL, a verb string and the site ID.
        /// </summary>
        private readonly ICloudAuthorizationSigGeneratorEngine _cloudAuthEngine;
        /// <summary>
        /// Read on every call rather than cached, so a change of current environment takes effect
        /// on the next request.
        /// </summary>
        private readonly ICurrentEnvironment _currentEnvironment;
        /// <summary>
        /// Used only by SendOTP and VerifyOTP, which authorize with internal headers instead of
        /// site-bound ones.
        /// </summary>
        private readonly IInternalAuthorization _internalAuthorization;
        /// <summary>
        /// Only stores the injected collaborators; nothing is checked here, so a null dependency
        /// shows up only when a method first uses it.
        /// </summary>
        public MgmtApiClient(ILogger logger, ICloudAuthorizationSigGeneratorEngine cloudAuthEngine,
                        IInternalAuthorization internalAuthorization,
                        ICurrentEnvironment currentEnvironment)
        {
            _logger = logger;
            _cloudAuthEngine = cloudAuthEngine;
            _currentEnvironment = currentEnvironment;
            _internalAuthorization = internalAuthorization;
        }

        /// <summary>
        /// Calls Mgmt API for release pool configuration for the product
        /// </summary>
        /// <param name="galraNoVersion">GalraNoVersion to compare release pool against</param>
        /// <param name="siteId">Site ID</param>
        /// <param name="productName">Product name to get version for. e.g. GalraNoApiGateway</param>
        /// <returns>The latest compatible version for the product from release pool</returns>
        public async Task<ProductVersionResponse> GetProductVersionToInstall(string galraNoVersion, string siteId, string productName)
        {
            // Everything sits inside the try, including the version trimming and header
            // generation, so any failure comes back as a ProductVersionResponse with Exception set
            // instead of propagating.
            try
            {
                //Remove the last string containing fix version to search for version and ignore patch version
                galraNoVersion = galraNoVersion.Substring(0, galraNoVersion.LastIndexOf("."));

                // Get Mgmt URL from current environment for the site
                var apiUrl = _currentEnvironment.GetCurrentEnvironment().AdminServiceUrl;
                // By here the version has lost its last dot segment, so "20.1.3" is sent as
                // ehrVersion=20.1. A version with no dot gives LastIndexOf -1, so Substring throws
                // and the catch below returns that exception. fallbackToGlobal=true is sent on
                // every lookup.
                var mgmtUrl = UrlUtility.Combine(apiUrl,
                        $"/pools/product/upgrade?siteId={siteId}&ehrVersion={galraNoVersion}&productName={productName}&fallbackToGlobal=true");

                // The verb string "GET" matches the GetAsync call below, and the URL passed is the
                // one requested, because headers are generated for each request.
                var headers = _cloudAuthEngine.GenerateAuthHeaders(mgmtUrl, "GET", siteId);
                // A null header set becomes an exception, which the catch converts into a result
                // with Exception set.
                if (headers == null)
                {
                    throw new Exception("Unable to generate auth headers.");
                }

                _logger.Debug($"Calling Version route {mgmtUrl}");

                // A new client is used for each call; the generated headers go on its defaults, so
                // they apply to the single request it sends.
                using (var client = new HttpClient())
                {
                    foreach (var pair in headers)
                    {
                        client.DefaultRequestHeaders.Add(pair.Key, pair.Value);
                    }
                    _logger.Info($"Calling mgmt api product upgrade route {mgmtUrl}");
                    using (var response = await client.GetAsync(mgmtUrl).ConfigureAwait(false))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            // On success the body is deserialized as-is into
                            // ProductVersionResponse and returned to the caller.
                            var productVersionResponse =
                                JsonConvert.DeserializeObject<ProductVersionResponse>(await response.Content
                                    .ReadAsStringAsync().ConfigureAwait(false));
                            _logger.Info($"Latest Version for {productVersionResponse.ProductName} is {productVersionResponse.ProductVersion}");
                            return productVersionResponse;
                        }

                        // For a non-success status the result carries only StatusCode and
                        // ReasonPhrase and no Exception, which lets callers tell a refused request
                        // from a thrown failure.
                        return new ProductVersionResponse
                        {
                            StatusCode = response.StatusCode,
                            ReasonPhrase = response.ReasonPhrase
                        };
                    }
                }
            }
            catch (AggregateException ex)
            {
                // Each inner exception is logged separately, but the caller receives the whole
                // AggregateException.
                foreach (var innerException in ex.InnerExceptions)
                {
                    _logger.Error(innerException);
                }
                return new ProductVersionResponse { Exception = ex };
            }
            catch (Exception ex)
            {
                // Any other failure, such as the Substring on a version with no dot or a failed
                // request, is logged and returned rather than rethrown.
                _logger.Error(ex);
                return new ProductVersionResponse { Exception = ex };
            }
        }

        /// <summary>
        /// Updates the relay client for a given site.
        /// </summary>
        /// <param name="siteId">The site identifier</param>
        public async Task<bool> UpdateActiveRelayClient(string siteId, string serverName)
        {
            // Safety checks
            if (string.IsNullOrWhiteSpace(serverName))
            {
                // Arguments are checked before any network work: a null, empty or whitespace
                // server name is logged and then throws ArgumentException.
                _logger.Error($"Invalid server name {serverName} provided.");
                throw new ArgumentException("serverName");
            }

            // The site ID must parse as a GUID; the parsed value is discarded because the original
            // string is what goes into the route.
            if (!Guid.TryParse(siteId, out var _))
            {
                _logger.Error($"Invalid site ID {siteId} provided.");
                throw new ArgumentException("siteId");
            }

            // Get Mgmt URL from current environment for the site
            var apiUrl = _currentEnvironment.GetCurrentEnvironment().AdminServiceUrl;
            // Both values go into the path, so for server APP01 the route ends
            // /update/{siteId}/relayclient/APP01.
            var mgmtApiUrl = UrlUtility.Combine(apiUrl, $"/update/{siteId}/relayclient/{serverName}");

            // Headers are generated for PUT because PutAsync sends this request. There is no try
            // here, so a null header set or a failed request propagates as an exception.
            var headers = _cloudAuthEngine.GenerateAuthHeaders(mgmtApiUrl, "PUT", siteId);
            if (headers == null)
            {
                throw new Exception("Unable to generate auth headers.");
            }

            _logger.Debug($"Calling Update route {mgmtApiUrl}");

            using (var client = new HttpClient())
            {
                foreach (var pair in headers)
                {
                    client.DefaultRequestHeaders.Add(pair.Key, pair.Value);
                }

                _logger.Info($"Calling mgmt api product upgrade route {mgmtApiUrl}");

                // PutAsync is given null content, so the request has no body and all its data
                // travels in the path.
                using (var response =
                       await client.PutAsync(mgmtApiUrl, null).ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        _logger.Debug($"Update route {mgmtApiUrl} succeeded.");
                        return true;
                    }

                    // A non-success status is logged and then falls through to return false rather
                    // than throwing.
                    _logger.Error(
                        $"Updating active relay client for the site {siteId} failed with the status code {response.StatusCode}");
                }
            }

            return false;
        }

        /// <summary>
        /// Return UTC time
        /// </summary>
        public async Task<DateTime?> GetUtcTime()
        {
            // No auth headers are generated for this route, so the client sends the request with
            // no default headers.
            var apiUrl = _currentEnvironment.GetCurrentEnvironment().AdminServiceUrl;
            var mgmtApiUrl = UrlUtility.Combine(apiUrl, "/datetime/utcnow");

            _logger.Debug($"Calling UTC-Time route {mgmtApiUrl}");

            using (var client = new HttpClient())
            {
                using (var response =
                       await client.GetAsync(mgmtApiUrl).ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        try
                        {
                            // The body is read as a JSON value and converted to DateTime by
                            // Json.NET; the value is returned without further change.
                            return JsonConvert.DeserializeObject<DateTime>(content);
                        }
                        catch (Exception ex)
                        {
                            // A parse failure is logged together with the raw content and falls
                            // through to return null.
                            _logger.Error($"Parsing UTC time from Management API failed, content is '{content}'" + ex.InnerException);
                        }
                    }
                    else
                    {
                        _logger.Error($"Getting UTC time from Management API failed with the status code {response.StatusCode}");
                    }
                }
            }

            // Null covers both a non-success status and a body that would not parse; a request
            // that fails outright throws from GetAsync instead.
            return null;
        }

        /// <summary>
        /// Request cloud service deactivate site
        /// </summary>
        public async Task DeactivateSite(string siteId)
        {
            // The site ID must be a GUID; otherwise ArgumentException is thrown before any request
            // is made.
            if (!Guid.TryParse(siteId, out var _))
            {
                _logger.Error($"Invalid site Id {siteId} provided.");
                throw new ArgumentException("siteId");
            }

            var apiUrl = _currentEnvironment.GetCurrentEnvironment().AdminServiceUrl;
            var mgmtApiUrl = UrlUtility.Combine(apiUrl, $"/api/sites/{siteId}/deactivate");
            // Headers are generated for PUT to match the PutAsync call below.
            var headers = _cloudAuthEngine.GenerateAuthHeaders(mgmtApiUrl, "PUT", siteId);
            if (headers == null)
            {
                throw new Exception("Unable to generate auth headers.");
            }

            using (var client = new HttpClient())
            {
                foreach (var pair in headers)
                {
                    client.DefaultRequestHeaders.Add(pair.Key, pair.Value);
                }

                using (var response = await client.PutAsync(mgmtApiUrl, null).ConfigureAwait(false))
                {
                    // Unlike the other calls, a non-success status throws here, with the status
                    // code and reason phrase in the message, so callers must catch it.
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception($"Site deactivation failed. Response from server was {response.StatusCode} ({response.ReasonPhrase}).");
                    }

                    // Logged only after the service has accepted the request.
                    _logger.Info("Site deactivation is completed.");
                }
            }

        }

        /// <summary>
        /// Send OTP to user's email address
        /// </summary>
        public async Task<bool> SendOTP(string emailAddress)
        {
            var apiUrl = _currentEnvironment.GetCurrentEnvironment().AdminServiceUrl;
            var mgmtApiUrl = UrlUtility.Combine(apiUrl,
                $"/api/MultiFactorAuthentication/send-otp-by-email?emailAddress={ Uri.EscapeDataString(emailAddress) }");

            const string applicationId = "YOUR_APPLICATION_ID";
            const string productId = "YOUR_PRODUCT_ID";
            // Internal headers are generated for GET from the route, the application and product
            // identifiers above, an empty fourth argument and the caller name SuiteManager.
            var headers = _internalAuthorization.GenerateInternalAuthHeaders(mgmtApiUrl, applicationId, productId,
                "", "SuiteManager", HttpMethod.Get);
            // When headers are missing no request is sent, and the method returns false rather
            // than throwing, unlike VerifyOTP.
            if (headers == null)
            {
                _logger.Error("Unable to generate auth headers.");
                return false;
            }

            using (var client = new HttpClient())
            {
                foreach (var pair in headers)
                {
                    client.DefaultRequestHeaders.Add(pair.Key, pair.Value);
                }

                using (var response = await client.GetAsync(mgmtApiUrl).ConfigureAwait(false))
                {
                    // A non-success status is logged with its reason phrase and returns false.
                    if (!response.IsSuccessStatusCode)
                    {
                        _logger.Error($"Response from Management API for Send OTP request is StatusCode: {response.StatusCode} and ReasonPhrase : {response.ReasonPhrase}");
                        return false;
                    }
                    var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    _logger.Info("Response from Send OTP request : " + content);
                    // A 2xx response alone is not enough: the body must be a JSON object whose
                    // emailStatus field reads "200" as a string, otherwise the result is false.
                    if (((JObject)JsonConvert.DeserializeObject(content))["emailStatus"]
                        .Value<string>() != "200")
                        return false;
                }
            }


            // Reached only when the HTTP status succeeded and emailStatus matched.
            return true;
        }

        /// <summary>
        /// Verify OTP entered by user
        /// </summary>
        public async Task<bool> VerifyOTP(string emailAddress, string otp)
        {
            var apiUrl = _currentEnvironment.GetCurrentEnvironment().AdminServiceUrl;
            // Both the address and the code are escaped, so each stays a single query value even
            // if it contains & or =.
            var mgmtApiUrl = UrlUtility.Combine(apiUrl,
                $"/api/MultiFactorAuthentication/verify-otp-by-email?emailAddress={ Uri.EscapeDataString(emailAddress) }&otp={ Uri.EscapeDataString(otp) }");

            const string applicationId = "YOUR_APPLICATION_ID";
            const string productId = "YOUR_PRODUCT_ID";
            var headers = _internalAuthorization.GenerateInternalAuthHeaders(mgmtApiUrl, applicationId, productId,
                "", "SuiteManager", HttpMethod.Get);
            // Here missing headers throw with a message meant for the user instead of returning
            // false, so callers can tell an authorization setup failure from a wrong code.
            if (headers == null)
            {
                _logger.Error("Unable to generate auth headers.");
                throw new Exception("Not able to verify OTP currently, please refer to the logs for more details");
            }

            using (var client = new HttpClient())
            {
                foreach (var pair in headers)
                {
                    client.DefaultRequestHeaders.Add(pair.Key, pair.Value);
                }

                using (var response = await client.GetAsync(mgmtApiUrl).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        _logger.Error($"Response from Management API for verfiy OTP request is StatusCode: {response.StatusCode} and ReasonPhrase : {response.ReasonPhrase}");
                        return false;
                    }
                    var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    _logger.Info("Response from verfiy OTP request : " + content);
                    // Same check as in SendOTP but on the status field: the code counts as
                    // verified only when that field reads "200".
                    if (((JObject)JsonConvert.DeserializeObject(content))["status"]
                        .Value<string>() != "200")
                        return false;
                }
            }


            return true;
        }
    }
}
