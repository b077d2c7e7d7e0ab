/*
 * Manages per-practice API service users: it checks a login against a remote validation endpoint,
 * lists every practice with its matching service user and license state, and moves users between
 * active and inactive states through the database engine. GetServiceUsers returns ServiceUser
 * records whose ActiveStatus and PreviousActiveStatus start out equal. A caller changes
 * ActiveStatus and passes each record to UpdateServiceUserStatus, which compares the two flags to
 * choose activation, retrieval or deactivation. Activation makes sure practice and enterprise
 * GUIDs exist, creates or reactivates the user and records it in the license master. Private
 * helpers build Basic and HMAC-signed authorization headers from a canonical URI, query and
 * timestamp.
 */
using Newtonsoft.Json;
using GalraNo.Api.Common.Encryption;
using GalraNo.Api.Nexus.Common.Authorization;
using GalraNo.Api.Nexus.Common.DataAccess;
using GalraNo.Api.Nexus.Common.Environments;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.ServiceManager.Data.Dto;
using GalraNo.Api.Nexus.ServiceManager.Data.Model;
using GalraNo.Api.Nexus.ServiceManager.Engine;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.ServiceManager.Manager
{
    /// <summary>
    /// All fields are readonly and set from constructor injection, so the class keeps no per-call
    /// state between method calls.
    /// </summary>
    public class ServiceUserManager : IServiceUserManager
    {
        /// <summary>
        /// Passed as the last name when a new service user is added, and copied into every
        /// ServiceAccount that activation returns.
        /// </summary>
        private const string LastName = "Patient API";
        private readonly IDatabaseEngine _databaseEngine;
        private readonly ICurrentEnvironment _currentEnvironment;
        private readonly IHashProvider _hashProvider;
        private readonly Common.ILogger _logger;
        private readonly IOidBuilderManager _oidBuilderManager;
        private readonly IInternalAuthorization _internalAuthorization;
        private readonly IInstallDataAccess _installDataAccess;

        public ServiceUserManager(IOidBuilderManager oidBuilderManager, IHashProvider hashProvider, Common.ILogger logger, IDatabaseEngine databaseEngine, ICurrentEnvironment currentEnvironment, IInternalAuthorization internalAuthorization, IInstallDataAccess installDataAccess)
        {
            _oidBuilderManager = oidBuilderManager;
            _hashProvider = hashProvider;
            _logger = logger;
            _databaseEngine = databaseEngine;
            _currentEnvironment = currentEnvironment;
            _internalAuthorization = internalAuthorization;
            _installDataAccess = installDataAccess;
        }

        /// <summary>
        /// Sends a GET to the admin service's patient-access/validate endpoint, with the site id,
        /// login id, password hash and staging type in the query string. Returns true only when the
        /// HTTP status is a success and the HttpStatusCode inside the JSON body is also in 200–299.
        /// Any exception, including a JSON parse failure, is logged by its message and turned into
        /// false.
        /// </summary>
        public async Task<bool> GetLoginDefaults(string loginId, string passwordHash)
        {
            try
            {
                var siteId = _databaseEngine.GetSiteId();
                var enterpriseInfoUrl = $"{_currentEnvironment.GetCurrentEnvironment().AdminServiceUrl}patient-access/validate?siteId={siteId}&loginId={loginId}&passwordHash={passwordHash}&routerUrl={_currentEnvironment.GetCurrentEnvironment().StagingTypeEnvironment}";
                var authkey = _installDataAccess.GetAuthKey();

                // Cookies are turned off, so only the default headers added below go with the
                // request. The handler and client are created and disposed on every call.
                using (var handler = new HttpClientHandler { UseCookies = false })
                using (var httpClient = new HttpClient(handler))
                {
                    // The gateway headers are built from the same URL and GET method that the
                    // request below uses, so they are generated only after the URL is final.
                    var headers =
                        _internalAuthorization.GenerateInternalAuthHeaders(enterpriseInfoUrl, siteId, authkey, "", "SuiteManager", HttpMethod.Get);
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        // Only the header key is logged, so header values stay out of the log.
                        _logger.Info($"Adding gateway header. Key: {header.Key}");
                        httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
                    }
                    using (var request = new HttpRequestMessage(HttpMethod.Get, new Uri(enterpriseInfoUrl)))
                    {
                        _logger.Debug($"Calling patient access validation for {loginId}.");
                        string content;
                        using (var response = await httpClient.SendAsync(request).ConfigureAwait(false))
                       {
                            _logger.Debug($"Patient access validation call for {loginId} complete.");
                            _logger.Debug($"Reading patient access validation response for {loginId}.");
                            content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            _logger.Debug($"Finished reading patient access validation response for {loginId}.");
                            // On a failed HTTP status, the body is parsed only to log its error
                            // message and status. A blank body, or one that parses to null, skips
                            // that log and still returns false.
                            if (!response.IsSuccessStatusCode)
                            {
                                _logger.Error($"An error occurred while validating patient access for loginId: {loginId}. Status Code: {response.StatusCode}. Reason Phrase: {response.ReasonPhrase}");
                                if (!string.IsNullOrWhiteSpace(content))
                                {
                                    var result = JsonConvert.DeserializeObject<PatientAccessResult>(content);
                                    if (result != null)
                                        _logger.Error($"Error Message from Mgmt API: {result.ErrorMessage}. Status Code: {result.HttpStatusCode}. Login Id: {loginId}");
                                }
                            
                                return false;
                            }

                            // An HTTP success can still carry a failure in the body. For example,
                            // a 200 response whose body has HttpStatusCode 401 is logged as an
                            // error and returns false. If the body parses to null, the property
                            // access throws and the catch returns false.
                            var patientAccessResult = JsonConvert.DeserializeObject<PatientAccessResult>(content);
                            if ((int)patientAccessResult.HttpStatusCode >= 200 && (int)patientAccessResult.HttpStatusCode <= 299)
                            {
                                _logger.Info($"Successfully validated patient access account for loginId: {loginId}");
                                return true;
                            }
                            _logger.Error($"Response from the management API while attempting to validate loginId:{loginId}. Patient Access Status Code: {patientAccessResult.HttpStatusCode}. Error Message: {patientAccessResult.ErrorMessage}");
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds one entry per practice, in the order the practices are returned. The expected
        /// login id is "Pat_{enterprise_id}_{practice_id}" and is matched case-insensitively. A
        /// practice with no stored user gets a placeholder UserId counted down from
        /// GetMinServiceUserId. If the minimum is 5, the first such practice gets 4 and the next
        /// gets 3. Entries with a stored user carry a null UserId.
        /// </summary>
        public List<ServiceUser> GetServiceUsers(string siteId, int gcn)
        {
            _logger.Debug("Calling m_DatabaseEngine.GetEnterprises()");
            var enterprises = _databaseEngine.GetEnterprises();
            _logger.Debug("Calling m_DatabaseEngine.GetPractices()");
            var practices = _databaseEngine.GetPractices();
            var serviceUserId = _databaseEngine.GetMinServiceUserId();
            var loginIds = practices.Select(x => {return $"Pat_{x.enterprise_id}_{x.practice_id}";}).ToList();
            _logger.Debug($"m_DatabaseEngine.GetServiceUsersIfExist(loginIds) for loginIds: {string.Join(", ", loginIds)}.");
            
            var serviceUsers = _databaseEngine.GetServiceUsersIfExist(loginIds);

            var userIds = serviceUsers.Select(x => { return x.UserId; }).ToList();
            var autoLicenseDict = _databaseEngine.CheckIfApiServiceUsersExistInLicenseDetail(userIds);

            var serviceUserList = new List<ServiceUser>();
            foreach (var practice in practices)
            {
                var isActive = false;
                var serviceUser = serviceUsers.FirstOrDefault(x => string.Equals(x.LoginId, $"Pat_{practice.enterprise_id}_{practice.practice_id}", StringComparison.OrdinalIgnoreCase));
                // The generated master entry login is built for every practice, even one without a
                // stored user. Its EmailLoginId is the value a stored user is checked against.
                var serviceUserEmailCheck = _databaseEngine.CreateUserMasterEntryLogin(practice.enterprise_id, practice.practice_id, siteId, gcn);
                // A stored email that differs from the generated one and starts with
                // "patientapisvc" (compared in lower case) is rewritten to the generated login,
                // and its licensed API record is deleted. isActive stays false, so that practice
                // is listed as inactive.
                if (serviceUser != null && serviceUser.EmailLoginId != serviceUserEmailCheck.EmailLoginId && serviceUser.EmailLoginId.ToLower().StartsWith("patientapisvc"))
                {
                    _logger.Error($"Found mismatching email login ids for EnterpriseId: {practice.enterprise_id} PracticeId:{practice.practice_id}.{Environment.NewLine}" +
                                  $"Found email Id: {serviceUser?.EmailLoginId}. Generated email Id:{serviceUserEmailCheck.EmailLoginId}");
                    serviceUser = _databaseEngine.UpdateServiceUser(serviceUser, serviceUserEmailCheck, practice.enterprise_id, practice.practice_id, true);
                    _databaseEngine.DeleteLicensedApiUser(serviceUser.UserId);
                }
                else if (serviceUser != null && serviceUser.UserId != 0 && !serviceUser.IsDeleted)
                {
                    // A user counts as active only if it exists, has a nonzero id, is not deleted
                    // and appears in the license dictionary. TryGetValue leaves isActive false
                    // when the id is missing.
                    autoLicenseDict.TryGetValue(serviceUser.UserId, out isActive);
                }
                // The enterprise name is null when no enterprise has a matching id.
                var enterpriseName = enterprises.Find(x => x.enterprise_id == practice.enterprise_id)?.enterprise_name;
                // The counter only moves for practices without a stored user, so each such
                // practice gets its own distinct placeholder.
                serviceUserId = serviceUser == null ? serviceUserId - 1 : serviceUserId;

                serviceUserList.Add(new ServiceUser
                {
                    EnterpriseName = enterpriseName,
                    PracticeName = practice.practice_name,
                    ActiveStatus = isActive,
                    PreviousActiveStatus = isActive,
                    EnterpriseId = practice.enterprise_id,
                    PracticeId = practice.practice_id,
                    LoginId = serviceUser?.LoginId,
                    Password = serviceUser?.Password,
                    EmailLoginId = serviceUser?.EmailLoginId,
                    UserId = serviceUser == null ? serviceUserId : null

                });
            }

            return serviceUserList;

        }
      
        /// <summary>
        /// Does nothing but return an empty ServiceAccount when both ids are empty. Otherwise it
        /// first makes sure the practice's OID mapping exists, then acts on the flag pair:
        /// false→true activates, true→true retrieves the account, true→false deactivates, and
        /// false→false falls through to an empty account. The only null return comes from a failed
        /// deactivation or from a retrieval that finds no account.
        /// </summary>
        public ServiceAccount UpdateServiceUserStatus(ServiceUser user, string siteId, int gcn, IProgress<string> progress, int? newUserId = null)
        {
            if (user.EnterpriseId != string.Empty || user.PracticeId != string.Empty)
            {
                if (!_databaseEngine.DoesOidExist(user.EnterpriseId, user.PracticeId, OidBuilderManager.PatientApiExternalSystemId))
                {
                    progress.Report($"Oid doesn't exist for {user.EnterpriseId} and {user.PracticeId}. Generating now...");
                    // The enterprise OID is generated with a null practice id, and the practice
                    // OID with both ids. Both are stored together under the patient API external
                    // system id.
                    var enterpriseOid = _oidBuilderManager.GenerateOid(siteId, gcn, user.EnterpriseId, null);
                    var practiceOid = _oidBuilderManager.GenerateOid(siteId, gcn, user.EnterpriseId, user.PracticeId);
                    _databaseEngine.AddOid(enterpriseOid, practiceOid, user.EnterpriseId, user.PracticeId, OidBuilderManager.PatientApiExternalSystemId);
                }

                if (user.ActiveStatus && !user.PreviousActiveStatus)
                {
                    progress.Report($"Activating user for {user.EnterpriseId}, {user.PracticeId}, {user.EnterpriseName}, {user.PracticeName}");

                    var serviceAccount = ActivateServiceUser(siteId, gcn, user.EnterpriseId, user.PracticeId, user.EnterpriseName, user.PracticeName, progress, newUserId);
                    // The password of the newly activated account is written back onto the
                    // caller's ServiceUser object.
                    user.Password = serviceAccount.Password;
                    
                    return serviceAccount;
                }
                else if (user.ActiveStatus && user.PreviousActiveStatus)
                {
                    progress.Report($"Retrieving service account for {user.EnterpriseName}, {user.PracticeName}");
                    return GetServiceAccount(user);
                }
                else if (user.ActiveStatus == false && user.PreviousActiveStatus)
                {
                    progress.Report($"Deactivating user for {user.EnterpriseId}, {user.PracticeId}, {user.EnterpriseName}, {user.PracticeName}");
                    var success = DeactivateServiceUser(user.EnterpriseId, user.PracticeId, progress);
                    if (!success)
                        return null;
                }
            }
            return new ServiceAccount();
        }

        /// <summary>
        /// Reads the stored user for the enterprise and practice pair, and returns null when none
        /// exists.
        /// </summary>
        public ServiceAccount GetServiceAccount(string enterpriseId, string practiceId)
        {
            var serviceUser = _databaseEngine.GetServiceUserIfExist(enterpriseId, practiceId);
            if (serviceUser == null)
            {
                return null;
            }

            return new ServiceAccount
            {
                UserName = serviceUser.LoginId,
                Password = serviceUser.Password,
                Email = serviceUser.EmailLoginId
            };
        }

        /// <summary>
        /// Uses the credentials already on the record when login, password and email are all
        /// present. If any of them is blank, as in listing entries for practices without a stored
        /// user, it falls back to a database lookup by ids.
        /// </summary>
        private ServiceAccount GetServiceAccount(ServiceUser serviceUser)
        {
            if (serviceUser == null)
            {
                return null;
            }
            if (string.IsNullOrWhiteSpace(serviceUser.LoginId) || string.IsNullOrWhiteSpace(serviceUser.Password) || string.IsNullOrWhiteSpace(serviceUser.EmailLoginId))
            {
                return GetServiceAccount(serviceUser.EnterpriseId, serviceUser.PracticeId);
            }
            
            return new ServiceAccount
            {
                UserName = serviceUser.LoginId,
                Password = serviceUser.Password,
                Email = serviceUser.EmailLoginId
            };
        }

        /// <summary>
        /// Runs in a fixed order: practice GUID, then enterprise GUID, then the user, then the
        /// license master. A Guid.Empty result means the GUID is missing, so a new one is generated
        /// and stored. A new user is built from a fresh master entry login and the optional
        /// newUserId, then activated with false. An existing user is activated with true. Both
        /// GUIDs are returned in the ServiceAccount.
        /// </summary>
        private ServiceAccount ActivateServiceUser(string siteId, int gcn, string enterpriseId, string practiceId, string enterpriseName, string practiceName, IProgress<string> progress, int? newUserId = null)
        {
            progress.Report($"Retrieving PracticeGuid for {enterpriseName}, {practiceName}");
            
            var nxmdPracticeGuid = _databaseEngine.GetNxmdPracticeGuid(enterpriseId, practiceId);
            if (nxmdPracticeGuid == Guid.Empty)
            {
                nxmdPracticeGuid = Guid.NewGuid();
                progress.Report($"Couldn't find Guid. Adding PracticeGuid for {enterpriseName}, {practiceName}");
                
                _databaseEngine.AddNxmdPracticeGuid(enterpriseId, practiceId, nxmdPracticeGuid, practiceName);
            }

            progress.Report($"Retrieving EnterpriseGuid for {enterpriseName}");
            var nxmdEnterpriseGuid = _databaseEngine.GetNxmdEnterpriseGuid(enterpriseId);
            if (nxmdEnterpriseGuid == Guid.Empty)
            {                
                nxmdEnterpriseGuid = Guid.NewGuid();
                
                progress.Report($"Couldn't find Guid. Adding EnterpriseGuid for {enterpriseName}");
                
                _databaseEngine.AddNxmdEnterpriseGuid(enterpriseId, practiceId, nxmdEnterpriseGuid, practiceName, enterpriseName);
            }
            _logger.Debug($"Calling m_DatabaseEngine.GetServiceUserIfExist({enterpriseId}, {practiceId})");
            var serviceUser = _databaseEngine.GetServiceUserIfExist(enterpriseId, practiceId);

            if (serviceUser == null)
            {                
                progress.Report($"Adding ServiceUser({enterpriseId}, {practiceId}, {nxmdPracticeGuid}, {nxmdEnterpriseGuid})");
                
                var masterEntryLogin = _databaseEngine.CreateUserMasterEntryLogin(enterpriseId, practiceId, siteId, gcn);
                
                serviceUser = _databaseEngine.AddServiceUser(enterpriseId, practiceId, LastName, siteId, masterEntryLogin, newUserId);
                _databaseEngine.ActivateServiceUser(serviceUser, enterpriseId, practiceId, false);

                progress.Report($"ServiceUser({enterpriseId}, {practiceId}, {nxmdPracticeGuid}, {nxmdEnterpriseGuid}) added.");
            }
            else
            {
                progress.Report($"Service user with userId {serviceUser.UserId} exists. Reactivating user.");
                
                _databaseEngine.ActivateServiceUser(serviceUser, enterpriseId, practiceId, true);

                progress.Report($"UserId {serviceUser.UserId} reactivated.");
            }

            // Serves as a guard in case AddServiceUser returns null. The exception reaches the
            // caller before any license entry is written.
            if (serviceUser == null)
            {
                progress.Report($"Service user is null.");
                throw new Exception("Service user is null.");
            }

            _databaseEngine.AddUserInLicenseMaster(serviceUser.UserId);
            return new ServiceAccount
            {
                Name = serviceUser.LoginId,
                UserName = serviceUser.LoginId,
                Email = serviceUser.EmailLoginId,
                Password = serviceUser.Password,
                PortalEnterpriseGuid = nxmdEnterpriseGuid,
                PortalPracticeGuid = nxmdPracticeGuid,
                PracticeName = practiceName,
                EnterpriseName = enterpriseName,
                LastName = LastName
            };
        }

        /// <summary>
        /// Base64-encodes "userName:password" as ASCII bytes. For example, "a:b" becomes "Basic
        /// YTpi". Characters outside ASCII are encoded as '?'.
        /// </summary>
        private AuthenticationHeaderValue CreateAuthorizationHeader(string userName, string password)
        {
            var byteArray = Encoding.ASCII.GetBytes($"{userName}:{password}");
            return new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
        }

        /// <summary>
        /// Encodes the input as UTF-8, encrypts it with TripleDES in ECB mode with PKCS7 padding,
        /// and returns Base64 text. The key's UTF-8 bytes must form a valid TripleDES key length
        /// (16 or 24 bytes), or setting Key throws.
        /// </summary>
        public static string Encrypt(string input, string key)
        {
            byte[] inputArray = Encoding.UTF8.GetBytes(input);
            using (var tripleDES = TripleDES.Create())
            {
                tripleDES.Key = Encoding.UTF8.GetBytes(key);
                tripleDES.Mode = CipherMode.ECB;
                tripleDES.Padding = PaddingMode.PKCS7;
                var cTransform = tripleDES.CreateEncryptor();
                byte[] resultArray = cTransform.TransformFinalBlock(inputArray, 0, inputArray.Length);
                tripleDES.Clear();
                return Convert.ToBase64String(resultArray, 0, resultArray.Length);
            }
        }

        public static void Decrypt()
        {
            using (var tripleDES = TripleDES.Create())
            {
                tripleDES.Key = Encoding.UTF8.GetBytes("KEY-PLACEHOLDER!");
                tripleDES.Mode = CipherMode.ECB;
                tripleDES.Padding = PaddingMode.PKCS7;
                var cTransform = tripleDES.CreateDecryptor();
                var input = "passwordHere";
                var inputArray = Convert.FromBase64String(input);
                var resultArray = cTransform.TransformFinalBlock(inputArray, 0, inputArray.Length);
                var text = Encoding.UTF8.GetString(resultArray);
            }
        }

        /// <summary>
        /// The timestamp is taken once, so the X-NG-Date header carries the same value that was
        /// signed. The body digest is the MD5 of an empty string, because these headers cover
        /// requests with no body. The signing string uses the lower-cased user name, while the
        /// Authorization header carries the name as passed. The HMAC is keyed with the UTF-8 bytes
        /// of passwordHash.
        /// </summary>
        private Dictionary<string, string> GetAuthorizationHeaders(string url, string passwordHash, string siteId, string productId, HttpMethod method, string userName)
        {
            
            var timeStamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            var canonicalUri = GetCanonicalUri(url);
            // The query hash and the body digest are both upper-cased, so the hex text in the
            // signing string always has one case.
            var canonicalQuery = GetCanonicalQuery(url).ToUpper();
            var messageDigest = _hashProvider.Md5(String.Empty).ToUpper();

            var stringSigning = GetSigningString(userName.ToLower(), timeStamp, productId, method.ToString(), canonicalUri, canonicalQuery, messageDigest);

            var signature = _hashProvider.HmacHash(Encoding.UTF8.GetBytes(stringSigning), Encoding.UTF8.GetBytes(passwordHash));

            var headers = new Dictionary<string, string>();
            var authorization = $"GALRANO-AMB-API-V2  Credential={userName}, Signature={signature}";
            headers["Authorization"] = authorization;
            headers["X-NG-Date"] = timeStamp;
            headers["X-NG-Product"] = productId;
            headers["X-NGE-Site-Id"] = siteId;

            return headers;
        }

        private static string GetCanonicalUri(string uri)
        {
            if (String.IsNullOrEmpty(uri) || !Uri.IsWellFormedUriString(uri, UriKind.RelativeOrAbsolute))
            {
                return "/";
            }
            else
            {
                var absPath = new Uri(uri).AbsolutePath;
                return absPath.StartsWith("/") ? absPath : "/" + absPath;
            }
        }

        private string GetCanonicalQuery(string url)
        {
            if (String.IsNullOrEmpty(url))
            {
                return String.Empty;
            }
            if (!Uri.IsWellFormedUriString(url, UriKind.RelativeOrAbsolute))
            {
                throw new FormatException("URL is not properly formatted");
            }
            var query = new Uri(url).Query;

            if (string.IsNullOrWhiteSpace(query))
            {
                query = string.Empty;
            }
            else if (query.StartsWith("?"))
            {
                query = query.Substring(1);
            }

            return _hashProvider.Md5(query);
        }

        /// <summary>
        /// The parts are joined in this fixed order with no separators, so changing the order or
        /// adding a part changes every signature. Only productId is trimmed.
        /// </summary>
        private string GetSigningString(string email, string timestamp, string productId, string method, string canonicalUri, string query, string bodyMd5)
        {
            var sb = new StringBuilder();

            sb.Append(email);
            sb.Append(timestamp);
            sb.Append(productId.Trim());
            sb.Append(method);
            sb.Append(canonicalUri);
            sb.Append(query);
            sb.Append(bodyMd5);

            return sb.ToString();
        }

        /// <summary>
        /// Expects a stored service user for the ids. It marks the user inactive locally, then
        /// removes it from the license detail table, and returns true once both calls finish.
        /// </summary>
        private bool DeactivateServiceUser(string enterpriseId, string practiceId, IProgress<string> progress)
        {
            progress.Report($"Checking if service user exists for EnterpriseId:{enterpriseId}, PracticeId:{practiceId}");

            var userId = _databaseEngine.GetServiceUserIfExist(enterpriseId, practiceId).UserId;

            progress.Report($"Removing service user (locally): {userId}");
            _logger.Debug($"Removing service user (locally): {userId}");
            _databaseEngine.DeactivateServiceUser(userId);

            progress.Report($"Deleting from license table: {userId}");
            _logger.Debug($"Calling m_DatabaseEngine.DeleteUserFromLicenseDetail({userId})");
            _databaseEngine.DeleteUserFromLicenseDetail(userId);

            return true;
        }
    }
}
