/*
 * Talks to a remote site gateway over HTTP for this install and keeps the gateway auth key in the
 * local configuration options. ActivateSite generates a new key, sends it in a signed request, and
 * stores it only when the gateway reports success. The later calls sign with the site id as
 * consumer and a caller-supplied auth key as secret. UpdateSite builds its payload from host,
 * database and practice-mapping data. The small GET and PUT calls put their data in the query
 * string and send an empty body through SendSignedRequest. Each request uses its own HttpClient,
 * and each repository use gets its own disposed IInstallRepository.
 */
using System;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Common.Utils;
using StructureMap;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using GalraNo.Api.Nexus.Common.Authorization;
using System.Collections.Generic;
using GalraNo.Api.Nexus.Common.Models;
using System.Linq;
using GalraNo.Api.Nexus.Common.DataAccess.Repository;
using GalraNo.Api.Nexus.Common.Extensions;
using GalraNo.Api.Nexus.ApiGateway.Models;

namespace GalraNo.Api.Nexus.Common.Engine
{
    public class SiteActivationEngine : ISiteActivationEngine
    {
        private readonly ILogger _logger;
        private readonly IContainer _container;
        private readonly IInternalAuthorization _internalAuthorization;

        public SiteActivationEngine(ILogger logger, IContainer container, IInternalAuthorization internalAuthorization)
        {
            _logger = logger;
            _container = container;
            _internalAuthorization = internalAuthorization;
        }

        public async Task<SiteActivationResponse> ActivateSite(Uri baseUri, Guid siteId, int  gcn, string clientName, string productName, string environmentType, Guid? installId)
        {
            _logger.Info("Attempting to activate site");

            // The key is generated first because it travels inside the payload. It is saved
            // locally only after a successful reply, so a failed activation writes nothing to the
            // database.
            var authKey = GenerateAuthKey();

            var requestPayload = CreateSiteActivationRequest(authKey, clientName, gcn, siteId, environmentType, installId);

            // Relative to baseUri, which ends in a slash: a base of host/x/ yields
            // host/x/api/sites/activate?id=<siteId>.
            var url = new Uri(baseUri, string.Format("api/sites/activate?id={0}", siteId)).ToString();

            // The header generator receives the exact url and payload that are sent below, so any
            // change to the body or the address must be made before this call.
            var headers = _internalAuthorization.GenerateInternalAuthHeaders(url, "<consumer-id>", "<shared-secret>", requestPayload, productName, HttpMethod.Post);

            using (var client = new HttpClient())
            {
                // Headers go on the client's defaults; the client is created for this one request,
                // so they apply to nothing else.
                foreach (var kvp in headers)
                {
                    client.DefaultRequestHeaders.Add(kvp.Key, kvp.Value);
                }

                using (var httpContent = new StringContent(requestPayload, Encoding.UTF8, "application/json"))
                {
                    using (var result = await client.PostAsync(url, httpContent))
                    {

                        // A non-success HTTP status becomes a failed response carrying the status
                        // text, and the body is not read.
                        if (!result.IsSuccessStatusCode)
                        {
                            _logger.Error(string.Format("Response from site Activation was: {0}", result.StatusCode));
                            return new SiteActivationResponse
                            {
                                IsSuccessful = false,
                                ReasonPhrase = result.ReasonPhrase
                            };
                        }
                        // A 2xx reply can still report failure in its body; only IsSuccessful
                        // being true causes the key to be stored.
                        var response = JsonConvert.DeserializeObject<SiteActivationResponse>(await result.Content.ReadAsStringAsync());

                        if (response.IsSuccessful)
                        {
                            AddAuthKeyToDatabase(authKey);
                            return response;
                        }

                        // On a failure reported in the body, the ClientNameMismatch flag is logged
                        // and the response is still returned to the caller.
                        _logger.Error(string.Format("Error during site activation: ClientName Mismatch:{0}",response.ClientNameMismatch));
                        return response;
                    }
                }
            }
        }
        public async Task<SiteUpdateResponse> UpdateSite(string baseUri, string authKey, string productName, Guid siteId,
            string databaseName, string databaseServerName, string environment, string ehrVersion)
        {
            // Building the payload reads both mapping lists from the database before any network
            // call is made.
            var requestPayload = CreateSiteUpdateRequest(databaseName, databaseServerName, environment, ehrVersion, siteId);

            // baseUri must be absolute or new Uri throws; the path is kept, as above.
            var url = new Uri(new Uri(baseUri), string.Format("api/sites/{0}", siteId)).ToString();

            // Unlike activation, this request is signed with the site id as consumer and the
            // caller's auth key as secret, over the same payload string that is posted.
            var headers = _internalAuthorization.GenerateInternalAuthHeaders(url, siteId.ToString(), authKey, requestPayload, productName, HttpMethod.Post);

            using (var client = new HttpClient())
            {
                foreach (var kvp in headers)
                {
                    client.DefaultRequestHeaders.Add(kvp.Key, kvp.Value);
                }

                using (var httpContent = new StringContent(requestPayload, Encoding.UTF8, "application/json"))
                {
                    using (var result = await client.PostAsync(url, httpContent))
                    {

                        if (!result.IsSuccessStatusCode)
                        {
                            _logger.Error(string.Format("Response from site Activation was: {0}", result.StatusCode));
                            return new SiteUpdateResponse
                            {
                                IsSuccessful = false,
                                ReasonPhrase = result.ReasonPhrase
                            };
                        }
                        // As with activation, a 2xx reply is deserialized and its IsSuccessful
                        // flag decides whether HasGlobalPool is logged; the response is returned
                        // either way.
                        var response = JsonConvert.DeserializeObject<SiteUpdateResponse>(await result.Content.ReadAsStringAsync());

                        if (response.IsSuccessful)
                        {
                            return response;
                        }

                        _logger.Error(string.Format("Error during site update: Has global pool:{0}", response.HasGlobalPool));
                        return response;
                    }
                }
            }
        }

        /// <summary>
        /// Null when the site is unknown to the gateway or the call fails; the reason is logged.
        /// </summary>
        public async Task<SiteModel> GetSite(string baseUri, string authKey, string productName, Guid siteId)
        {
            try
            {
                var url = UrlUtility.Combine(baseUri, string.Format("/api/sites/{0}", siteId));

                using (var result = await SendSignedRequest(HttpMethod.Get, url, siteId, authKey, productName))
                {
                    if (!result.IsSuccessStatusCode)
                    {
                        _logger.Error(string.Format("Response from get site was: {0}", result.StatusCode));
                        return null;
                    }

                    return JsonConvert.DeserializeObject<SiteModel>(await result.Content.ReadAsStringAsync());
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error while getting the site", ex);
                return null;
            }
        }

        /// <summary>
        /// False when the gateway refuses the address or the call fails; the reason is logged. A
        /// null email is sent empty.
        /// </summary>
        public async Task<bool> SetClientEmail(string baseUri, string authKey, string productName, Guid siteId, string email)
        {
            try
            {
                // The email is passed through Uri.EscapeDataString, so a plus sign or at sign
                // travels as %2B or %40 and a plus is not read back as a space.
                var url = UrlUtility.Combine(baseUri, string.Format("/api/sites/{0}/clientemail?email={1}", siteId, Uri.EscapeDataString(email ?? string.Empty)));

                using (var result = await SendSignedRequest(HttpMethod.Put, url, siteId, authKey, productName))
                {
                    if (!result.IsSuccessStatusCode)
                    {
                        _logger.Error(string.Format("Response from set client email was: {0}", result.StatusCode));
                    }

                    return result.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error while setting the client email", ex);
                return false;
            }
        }

        public async Task UpdateEnvironmentType(string baseUri, string authKey, string productName, Guid siteId, string environmentType)
        {
            // Unlike GetSite and SetClientEmail, this method catches nothing, so a failed send
            // throws to the caller. A non-success status is only logged and is not reported back.
            var url = UrlUtility.Combine(baseUri, string.Format("/api/sites/{0}/environmenttype?environmentType={1}", siteId, Uri.EscapeDataString(environmentType ?? string.Empty)));

            using (var result = await SendSignedRequest(HttpMethod.Put, url, siteId, authKey, productName))
            {
                if (!result.IsSuccessStatusCode)
                {
                    _logger.Error(string.Format("Response from update environment type was: {0}", result.StatusCode));
                }
            }
        }

        /// <summary>
        /// A null flag is sent empty: the account has no credentials to validate (LocalSystem).
        /// </summary>
        public async Task UpdateIsServiceAccountCredentialValidFlag(string baseUri, string authKey, string productName, Guid siteId, bool? isServiceAccountCredentialValid)
        {
            // bool.ToString gives True or False, which is lowercased here. So true is sent as
            // isValid=true, and null as isValid= with an empty value.
            var isValid = isServiceAccountCredentialValid.HasValue ? isServiceAccountCredentialValid.Value.ToString().ToLowerInvariant() : string.Empty;
            var url = UrlUtility.Combine(baseUri, string.Format("/api/sites/{0}/serviceaccountcredentialvalid?isValid={1}", siteId, isValid));

            using (var result = await SendSignedRequest(HttpMethod.Put, url, siteId, authKey, productName))
            {
                if (!result.IsSuccessStatusCode)
                {
                    _logger.Error(string.Format("Response from update service account credential flag was: {0}", result.StatusCode));
                }
            }
        }

        public string GetAuthKeyFromDatabase()
        {
            // Reads the row that AddAuthKeyToDatabase writes; returns null until a key has been
            // stored.
            using( var repo = _container.GetInstance<IInstallRepository>())
            {
                var authKeyOption = repo.GetConfigurationOptions()
                    .WithAppName("API")
                    .WithInstanceName("CloudGateway")
                    .WithKeyName("AuthKey")
                    .FirstOrDefault();

                return authKeyOption?.OptionValue;
            }
        }

        /// <summary>
        /// Stores a new auth key without activating the site, for installs that bypass
        /// activation.
        /// </summary>
        public string GenerateAndAddAuthKeyToDatabase()
        {
            // The returned string is the key just stored, because AddAuthKeyToDatabase hands its
            // argument back.
            return AddAuthKeyToDatabase(GenerateAuthKey());
        }

        public void DeleteAuthKeyFromDatabase()
        {
            using (var repo = _container.GetInstance<IInstallRepository>())
            {
                var authKeyOption = repo.GetConfigurationOptions()
                    .WithAppName("API")
                    .WithInstanceName("CloudGateway")
                    .WithKeyName("AuthKey")
                    .FirstOrDefault();

                // Nothing to remove before the first activation.
                if (authKeyOption != null)
                {
                    repo.RemoveConfigurationOption(authKeyOption);
                }
            }
        }

        /// <summary>
        /// Signed as UpdateSite is: the site id as consumer and the auth key as secret, over an
        /// empty body.
        /// </summary>
        private async Task<HttpResponseMessage> SendSignedRequest(HttpMethod method, string url, Guid siteId, string authKey, string productName)
        {
            // The empty string passed as the payload matches the request, which carries no
            // content.
            var headers = _internalAuthorization.GenerateInternalAuthHeaders(url, siteId.ToString(), authKey, string.Empty, productName, method);

            using (var client = new HttpClient())
            {
                foreach (var kvp in headers)
                {
                    client.DefaultRequestHeaders.Add(kvp.Key, kvp.Value);
                }

                using (var request = new HttpRequestMessage(method, url))
                {
                    // SendAsync with the default completion option buffers the whole response body
                    // before returning, so callers can still read the content after this client is
                    // disposed. The caller owns the returned response and disposes it.
                    return await client.SendAsync(request);
                }
            }
        }

        private string CreateSiteActivationRequest(string authKey, string clientName, int  gcn, Guid siteId, string environmentType, Guid? installId)
        {
            // gcn is sent as its decimal string, so 1234 becomes "1234". Under Json.NET's default
            // settings, a null installId is serialized as JSON null.
            var siteActivationRequest = new SiteActivationRequest
            {
                AuthKey = authKey,
                ClientName = clientName,
                Gcn = gcn.ToString(),
                SiteId = siteId,
                EnvironmentType = environmentType,
                InstallId = installId
            };

            return JsonConvert.SerializeObject(siteActivationRequest);
        }

        private string CreateSiteUpdateRequest(string databaseName, string databaseServerName, string environment, string ehrVersion, Guid siteId)
        {
            var siteMappings = GetSiteMappings();

            var practiceMappings = GetPracticeMappings(siteId);

            // RelayServerName is this machine's host name, so the same request sent from another
            // server reports a different relay.
            var siteUpdateRequest = new SiteUpdateRequest
            {
                RelayServerName = Dns.GetHostName(),
                DatabaseName = databaseName,
                DatabaseServer = databaseServerName,
                Environment = environment,
                EhrVersion = ehrVersion,
                SiteMappings = siteMappings,
                PracticeMappings = practiceMappings
            };

            return JsonConvert.SerializeObject(siteUpdateRequest);
        }

        private string AddAuthKeyToDatabase(string authKey)
        {
            // The row uses user id 0 for both CreatedBy and ModifiedBy and the local clock for
            // both timestamps.
            var authKeyConfigurationOption = new ConfigurationOption
            {
                AppName = "API",
                CreatedBy = 0,
                CreateTimestamp = DateTime.Now,
                InstanceName = "CloudGateway",
                KeyName = "AuthKey",
                OptionValue = authKey,
                ModifiedBy = 0,
                ModifyTimestamp = DateTime.Now
            };

            using (var installRepo = _container.GetInstance<IInstallRepository>())
            {
                installRepo.AddOrUpdateDatabaseConfigurationOption(authKeyConfigurationOption);
            }

            return authKey;
        }

        private string GenerateAuthKey()
        {
            // Each call creates a fresh RSA key pair of the class's default size, 1024 bits, and
            // keeps only its prime P, which is half the modulus length: 64 bytes, or 128 hex
            // characters after Hex. ExportParameters(true) is needed because P is private key
            // material.
            using (var secretKey = new RSACryptoServiceProvider())
            {
                return Hex(secretKey.ExportParameters(true).P);
            }
        }

        private List<SiteMapping> GetSiteMappings()
        {

            using (var repo = _container.GetInstance<IInstallRepository>())
            {
                // The first ToList loads the practice rows so the projection runs in memory. The
                // final ToList builds the result before the repository is disposed.
                return repo.GetNxmdPractices().ToList()
                    .Select(x => new SiteMapping
                    {
                        EnterpriseId = x.enterprise_id,
                        PracticeId = x.practice_id,
                        PortalPracticeId = x.nx_practice_id
                    }).ToList();
            }

        }

        private List<PracticeMapping> GetPracticeMappings(Guid siteId)
        {
            using (var repo = _container.GetInstance<IInstallRepository>())
            {
                // Uses the same load-then-project pattern. Every mapping is stamped with the site
                // id being updated, and deleted practices are kept, with IsDeleted taken from
                // delete_ind, rather than filtered out.
                return repo.GetPractices().ToList()
                    .Select(x=> new PracticeMapping
                    {
                        PracticeId = x.practice_id,
                        PracticeName = x.practice_name,
                        AddressLine1 = x.address_line_1, 
                        AddressLine2=x.address_line_2,
                        City = x.city,
                        State = x.state,
                        Zip = x.zip,
                        IsDeleted = x.delete_ind,
                        SiteId = siteId
                    }).ToList();
            }
        }

        private static string Hex(byte[] data)
        {
            // Each byte becomes two lowercase hex digits with any leading zero kept: 0x0A gives 0a
            // and 255 gives ff. The output is therefore exactly twice the input length, which is
            // the capacity preset here.
            var hex = new StringBuilder(data.Length * 2);
            foreach (byte b in data) { hex.AppendFormat("{0:x2}", b); }

            return hex.ToString();
        }
    }
}
