// Stand-in for the product's management API (the AdminServiceUrl of an environment, the MgmtApiUrl
// setting), used for local runs and tests only. It listens on loopback, keeps its state in memory
// and serves only the routes the code calls. It is not the real service.
//
// Every route answers under the base path (default /mgmt, so http://localhost:81/mgmt/...).
// Repeated slashes are collapsed (ManagementApiAccessCheck appends "/datetime/utcnow" to a URL
// that may end in a slash).
//
// "signed" = refused with 401 unless the request carries the Authorization and X-NG-Date headers
// (presence only; the signature is not checked). Error bodies are
// { "HttpStatusCode": <int>, "ErrorMessage": "<text>" }.
//
// Routes
//   GET  datetime/utcnow                                         -> JSON date string, UTC now
//   POST api/sites/activate?id={siteId}            signed        body SiteActivationRequest
//        { SiteId, Gcn, ClientName, AuthKey [, EnvironmentType, InstallId] }
//        -> SiteActivationResponse { IsSuccessful, Message, ReasonPhrase, ClientNameMismatch }
//   POST api/sites/{siteId}                         signed        body SiteUpdateRequest
//        { RelayServerName, DatabaseName, DatabaseServer, RelayClientVersion, Environment,
//          EhrVersion, SiteMappings, PracticeMappings } -> SiteUpdateResponse
//        { IsSuccessful, Message, ReasonPhrase, HasGlobalPool }
//   PUT  api/sites/{siteId}/deactivate              signed        -> site (SiteModel shape)
//   PUT  update/{siteId}/relayclient/{server}       signed        -> site (SiteModel shape)
//   GET  pools/product/upgrade?siteId=&ehrVersion=&productName=&fallbackToGlobal=   signed
//        -> ProductVersionResponse { ProductName, ProductVersion, PackageDownloadUrl }
//   GET  packages/{productName}/{version}/{file}.zip               -> zip built in memory
//   GET  api/MultiFactorAuthentication/send-otp-by-email?emailAddress=              signed
//        -> { "emailStatus": "200", "message": ... }
//   GET  api/MultiFactorAuthentication/verify-otp-by-email?emailAddress=&otp=       signed
//        -> { "status": "200" | "400" | "404", "message": ... }
//   GET  patient-access/validate?siteId=&loginId=&passwordHash=&routerUrl=          signed
//        -> PatientAccessResult { HttpStatusCode, ErrorMessage }
//   GET  service-account/validate?sharedSecretName=&siteId=                         signed
//        -> EnterpriseApiServiceAccountResult { HttpStatusCode, ErrorMessage, IsValid }
//   GET  _test/otp?emailAddress=                                    -> { emailAddress, otp }
//
// Routes for the site-activation members that 001 calls on ISiteActivationManager and 006's
// SiteActivationEngine calls here (all signed, all answer 404 for an unknown site and return
// the site in the SiteModel shape on success):
//   GET  api/sites/{siteId}                                        GetSiteById -> SiteModel
//   PUT  api/sites/{siteId}/clientemail?email={email, empty clears} SetClientEmail
//   PUT  api/sites/{siteId}/environmenttype?environmentType={type} UpdateEnvironmentType
//   PUT  api/sites/{siteId}/serviceaccountcredentialvalid?isValid={true|false|empty for null}
//                                                                  UpdateIsServiceAccountCredentialValidFlag
// GetAuthorizationKey / GenerateAndAddAuthorizationKey / DeleteAuthorizationKey have no route:
// they work on the database configuration option API/CloudGateway/AuthKey, not on this service.

using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace GalraNo.Api.Nexus.Stubs.ManagementApi
{
    /// <summary>
    /// Starts the management API stand-in in the calling process. Tests: 
    /// <c>using var api = ManagementApiServer.Start();</c> then point the code at
    /// <c>api.BaseUrl</c> (the defaults match LocalEnvironment's http://localhost:81/mgmt).
    /// </summary>
    public static class ManagementApiServer
    {
        public const int DefaultPort = 81;
        public const string DefaultBasePath = "/mgmt";

        private static readonly ConcurrentDictionary<int, RunningManagementApi> Running = new();

        /// <summary>Starts listening on loopback; port 0 picks a free port (see Port on the result).</summary>
        public static RunningManagementApi Start(int port = DefaultPort, string basePath = DefaultBasePath)
        {
            return StartAsync(port, basePath).GetAwaiter().GetResult();
        }

        public static async Task<RunningManagementApi> StartAsync(int port = DefaultPort, string basePath = DefaultBasePath)
        {
            basePath = NormalizeBasePath(basePath);
            var state = new ManagementApiState();

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(ManagementApiServer).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.Logging.ClearProviders();
            builder.Logging.AddConsole();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            builder.WebHost.ConfigureKestrel(k =>
            {
                if (port == 0)
                {
                    k.Listen(IPAddress.Loopback, 0);
                }
                else
                {
                    k.ListenLocalhost(port); // 127.0.0.1 and [::1] where available
                }
            });

            var app = builder.Build();
            MapRoutes(app, state, basePath);
            await app.StartAsync().ConfigureAwait(false);

            var actualPort = port;
            if (port == 0)
            {
                var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
                actualPort = new Uri(address).Port;
            }

            var running = new RunningManagementApi(app, actualPort, basePath, state);
            Running[actualPort] = running;
            return running;
        }

        /// <summary>The last one-time code the server on that port sent to the address, or null.</summary>
        public static string GetLastOtp(string emailAddress, int port = DefaultPort)
        {
            return Running.TryGetValue(port, out var api) ? api.State.GetLastOtp(emailAddress) : null;
        }

        internal static void Forget(RunningManagementApi api)
        {
            Running.TryRemove(new KeyValuePair<int, RunningManagementApi>(api.Port, api));
        }

        private static string NormalizeBasePath(string basePath)
        {
            basePath = (basePath ?? string.Empty).Trim().Trim('/');
            return basePath.Length == 0 ? string.Empty : "/" + basePath;
        }

        // ------------------------------------------------------------------ routes

        private static void MapRoutes(WebApplication app, ManagementApiState state, string basePath)
        {
            // Path handling (see the top of the file), before routing so the rewritten path is matched.
            app.Use((context, next) =>
            {
                var path = Regex.Replace(context.Request.Path.Value ?? "/", "/{2,}", "/");
                if (basePath.Length > 0)
                {
                    if (!(path + "/").StartsWith(basePath + "/", StringComparison.OrdinalIgnoreCase))
                    {
                        context.Response.StatusCode = 404;
                        return Task.CompletedTask;
                    }
                    path = "/" + path.Substring(basePath.Length).TrimStart('/');
                    context.Request.PathBase = context.Request.PathBase.Add(basePath);
                }
                context.Request.Path = path;
                return next(context);
            });
            app.UseRouting();

            app.MapGet("/datetime/utcnow", () => Results.Json(DateTime.UtcNow));

            // Zip download; InstallDownloader sends no headers, so it is not signed.
            app.MapGet("/packages/{productName}/{version}/{fileName}", (string productName, string version, string fileName) =>
            {
                var zip = PackageBuilder.Build(productName, version);
                return zip == null
                    ? Error(404, $"No package for product '{productName}'.")
                    : Results.File(zip, "application/zip", fileName);
            });

            // Lets a manual run read the code that would have been e-mailed (tests can use GetLastOtp).
            app.MapGet("/_test/otp", (HttpRequest request) =>
            {
                var email = request.Query["emailAddress"].ToString();
                var otp = state.GetLastOtp(email);
                return otp == null ? Error(404, $"No code was sent to '{email}'.") : Results.Json(new { emailAddress = email, otp });
            });

            var signed = app.MapGroup("").AddEndpointFilter(async (context, next) =>
            {
                var headers = context.HttpContext.Request.Headers;
                if (string.IsNullOrWhiteSpace(headers.Authorization) || string.IsNullOrWhiteSpace(headers["X-NG-Date"]))
                {
                    return Error(401, "The request is not signed: the Authorization and X-NG-Date headers are required.");
                }
                return await next(context).ConfigureAwait(false);
            });

            signed.MapPost("/api/sites/activate", async (HttpRequest request) =>
            {
                if (!Guid.TryParse(request.Query["id"], out var siteId))
                    return Error(400, "Query 'id' must be a site id (GUID).");

                var body = await ReadJson<SiteActivationBody>(request).ConfigureAwait(false);
                if (body == null)
                    return Error(400, "The body must be a JSON SiteActivationRequest.");
                if (body.SiteId != Guid.Empty && body.SiteId != siteId)
                    return Error(400, "The body's SiteId does not match the query 'id'.");
                if (string.IsNullOrWhiteSpace(body.AuthKey) || string.IsNullOrWhiteSpace(body.ClientName))
                    return Error(400, "AuthKey and ClientName are required.");

                var result = state.Activate(siteId, body);
                return Results.Json(result);
            });

            signed.MapPost("/api/sites/{siteId}", async (string siteId, HttpRequest request) =>
            {
                if (!Guid.TryParse(siteId, out var id))
                    return Error(400, "The site id must be a GUID.");
                var body = await ReadJson<SiteUpdateBody>(request).ConfigureAwait(false);
                if (body == null)
                    return Error(400, "The body must be a JSON SiteUpdateRequest.");

                return state.Change(id, site =>
                {
                    if (!site.Enabled)
                        return Error(403, $"Site {id} is deactivated; activate it first.");
                    site.RelayServerName = body.RelayServerName;
                    site.DatabaseName = body.DatabaseName;
                    site.DatabaseServer = body.DatabaseServer;
                    site.ServerName = body.DatabaseServer;
                    site.RelayClientVersion = body.RelayClientVersion;
                    site.Environment = body.Environment;
                    site.EhrVersion = body.EhrVersion;
                    site.SiteMappings = body.SiteMappings ?? new List<JsonElement>();
                    site.PracticeMappings = body.PracticeMappings ?? new List<JsonElement>();
                    site.ModifyTimestamp = DateTime.UtcNow;
                    return Results.Json(new
                    {
                        IsSuccessful = true,
                        Message = "Site updated.",
                        ReasonPhrase = (string)null,
                        HasGlobalPool = state.HasGlobalPool
                    });
                });
            });

            signed.MapGet("/api/sites/{siteId}", (string siteId) =>
            {
                if (!Guid.TryParse(siteId, out var id))
                    return Error(400, "The site id must be a GUID.");
                var site = state.GetSite(id);
                return site == null ? Error(404, $"Site {id} is not activated.") : Results.Json(site);
            });

            signed.MapPut("/api/sites/{siteId}/deactivate", (string siteId) =>
                ChangeSite(state, siteId, site => site.Enabled = false));

            signed.MapPut("/update/{siteId}/relayclient/{server}", (string siteId, string server) =>
                ChangeSite(state, siteId, site => site.ActiveRelayClient = server));

            signed.MapPut("/api/sites/{siteId}/clientemail", (string siteId, HttpRequest request) =>
            {
                // ClientNotificationViewModel sends no address (null) when the user confirms an
                // empty one: that clears it.
                var email = request.Query["email"].ToString();
                if (email.Length > 0 && !MailAddress.TryCreate(email, out _))
                    return Error(400, "Query 'email' must be an e-mail address or empty.");
                return ChangeSite(state, siteId, site => site.ClientEmail = email.Length == 0 ? null : email);
            });

            signed.MapPut("/api/sites/{siteId}/environmenttype", (string siteId, HttpRequest request) =>
            {
                var environmentType = request.Query["environmentType"].ToString();
                if (string.IsNullOrWhiteSpace(environmentType))
                    return Error(400, "Query 'environmentType' is required.");
                return ChangeSite(state, siteId, site => site.EnvironmentType = environmentType);
            });

            signed.MapPut("/api/sites/{siteId}/serviceaccountcredentialvalid", (string siteId, HttpRequest request) =>
            {
                var text = request.Query["isValid"].ToString();
                bool? isValid = null;
                if (!string.IsNullOrWhiteSpace(text))
                {
                    if (!bool.TryParse(text, out var parsed))
                        return Error(400, "Query 'isValid' must be true, false or empty.");
                    isValid = parsed;
                }
                return ChangeSite(state, siteId, site => site.IsServiceAccountCredentialValid = isValid);
            });

            signed.MapGet("/pools/product/upgrade", (HttpRequest request) =>
            {
                var productName = request.Query["productName"].ToString();
                var ehrVersion = request.Query["ehrVersion"].ToString();
                bool.TryParse(request.Query["fallbackToGlobal"], out var fallbackToGlobal);
                if (!Guid.TryParse(request.Query["siteId"], out var siteId))
                    return Error(400, "Query 'siteId' must be a site id (GUID).");
                if (string.IsNullOrWhiteSpace(productName) || string.IsNullOrWhiteSpace(ehrVersion))
                    return Error(400, "Queries 'productName' and 'ehrVersion' are required.");

                var site = state.GetSite(siteId);
                if (site == null)
                    return Error(404, $"Site {siteId} is not activated.");
                if (!site.Enabled)
                    return Error(403, $"Site {siteId} is deactivated.");

                var version = state.GetPoolVersion(productName, fallbackToGlobal);
                if (version == null)
                    return Error(404, $"No release pool holds '{productName}' for site {siteId}" +
                                      (fallbackToGlobal ? "." : " (fallbackToGlobal is off)."));

                var downloadUrl = $"{request.Scheme}://{request.Host}{basePath}/packages/" +
                                  $"{Uri.EscapeDataString(productName)}/{Uri.EscapeDataString(version)}/" +
                                  $"{Uri.EscapeDataString(productName)}.{Uri.EscapeDataString(version)}.zip";
                return Results.Json(new
                {
                    ProductName = productName,
                    ProductVersion = version,
                    PackageDownloadUrl = downloadUrl
                });
            });

            signed.MapGet("/api/MultiFactorAuthentication/send-otp-by-email", (HttpRequest request) =>
            {
                var email = request.Query["emailAddress"].ToString();
                if (!MailAddress.TryCreate(email, out _))
                    return Error(400, "Query 'emailAddress' must be an e-mail address.");
                // Unlike the management API it imitates, this stub e-mails nothing. SendOtp only
                // stores a six-digit code, both as pending and as last sent for the address.
                // GetLastOtp or the _test/otp route then return that code.
                state.SendOtp(email);
                return Results.Json(new { emailStatus = "200", message = $"A code was sent to {email}." });
            });

            signed.MapGet("/api/MultiFactorAuthentication/verify-otp-by-email", (HttpRequest request) =>
            {
                var email = request.Query["emailAddress"].ToString();
                var otp = request.Query["otp"].ToString();
                if (!MailAddress.TryCreate(email, out _) || string.IsNullOrWhiteSpace(otp))
                    return Error(400, "Queries 'emailAddress' (an e-mail address) and 'otp' are required.");
                var outcome = state.VerifyOtp(email, otp);
                return outcome switch
                {
                    OtpOutcome.Verified => Results.Json(new { status = "200", message = "The code is verified." }),
                    OtpOutcome.NoCode => Results.Json(new { status = "404", message = $"No code is pending for {email}." }),
                    _ => Results.Json(new { status = "400", message = "The code is wrong." })
                };
            });

            signed.MapGet("/patient-access/validate", (HttpRequest request) =>
            {
                var loginId = request.Query["loginId"].ToString();
                var passwordHash = request.Query["passwordHash"].ToString();
                if (!Guid.TryParse(request.Query["siteId"], out var siteId))
                    return Error(400, "Query 'siteId' must be a site id (GUID).");
                if (string.IsNullOrWhiteSpace(loginId) || string.IsNullOrWhiteSpace(passwordHash))
                    return Error(400, "Queries 'loginId' and 'passwordHash' are required.");
                var site = state.GetSite(siteId);
                if (site == null)
                    return Error(404, $"Site {siteId} is not activated.");
                if (!site.Enabled)
                    return Error(403, $"Site {siteId} is deactivated.");
                return Results.Json(new { HttpStatusCode = 200, ErrorMessage = (string)null, LoginId = loginId, SiteId = siteId });
            });

            signed.MapGet("/service-account/validate", (HttpRequest request) =>
            {
                var sharedSecretName = request.Query["sharedSecretName"].ToString();
                if (string.IsNullOrWhiteSpace(sharedSecretName))
                    return Error(400, "Query 'sharedSecretName' is required.");
                if (!Guid.TryParse(request.Query["siteId"], out var siteId))
                    return Error(400, "Query 'siteId' must be a site id (GUID).");
                var site = state.GetSite(siteId);
                if (site == null)
                    return Error(404, $"Site {siteId} is not activated.");
                if (!site.Enabled)
                    return Error(403, $"Site {siteId} is deactivated.");
                return Results.Json(new { HttpStatusCode = 200, ErrorMessage = (string)null, IsValid = true, SiteId = siteId, ClientName = site.ClientName });
            });
        }

        /// <summary>Changes the stored site and answers with it (SiteModel shape); 404 for an unknown site.</summary>
        private static IResult ChangeSite(ManagementApiState state, string siteId, Action<SiteRecord> mutate)
        {
            if (!Guid.TryParse(siteId, out var id))
                return Error(400, "The site id must be a GUID.");
            return state.Change(id, site =>
            {
                mutate(site);
                site.ModifyTimestamp = DateTime.UtcNow;
                return Results.Json(site.Copy());
            });
        }

        internal static IResult Error(int status, string message)
        {
            return Results.Json(new { HttpStatusCode = status, ErrorMessage = message }, statusCode: status);
        }

        private static async Task<T> ReadJson<T>(HttpRequest request) where T : class
        {
            try
            {
                return await request.ReadFromJsonAsync<T>().ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is JsonException || ex is InvalidOperationException || ex is BadHttpRequestException)
            {
                return null;
            }
        }
    }

    /// <summary>A started stand-in. Dispose (or Stop) ends it.</summary>
    public sealed class RunningManagementApi : IDisposable, IAsyncDisposable
    {
        private readonly WebApplication _app;
        private int _stopped;

        internal RunningManagementApi(WebApplication app, int port, string basePath, ManagementApiState state)
        {
            _app = app;
            Port = port;
            BasePath = basePath;
            State = state;
        }

        public int Port { get; }
        public string BasePath { get; }

        /// <summary>For example http://localhost:81/mgmt (no trailing slash).</summary>
        public string BaseUrl => $"http://localhost:{Port}{BasePath}";

        public ManagementApiState State { get; }

        public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

        public async Task StopAsync()
        {
            if (Interlocked.Exchange(ref _stopped, 1) == 1)
                return;
            ManagementApiServer.Forget(this);
            await _app.StopAsync().ConfigureAwait(false);
            await _app.DisposeAsync().ConfigureAwait(false);
        }

        public void Stop() => StopAsync().GetAwaiter().GetResult();

        public void Dispose() => Stop();

        public async ValueTask DisposeAsync() => await StopAsync().ConfigureAwait(false);
    }

    public enum OtpOutcome
    {
        Verified,
        WrongCode,
        NoCode
    }

    /// <summary>
    /// The stand-in's in-memory state: sites, release pools and one-time codes. What one call
    /// stores, the next reads. Thread-safe.
    /// </summary>
    public sealed class ManagementApiState
    {
        private readonly object _lock = new();
        private readonly Dictionary<Guid, SiteRecord> _sites = new();
        private readonly Dictionary<string, string> _globalPool = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _pendingOtps = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _lastOtps = new(StringComparer.OrdinalIgnoreCase);

        public ManagementApiState()
        {
            // The global release pool starts with every product 006 installs, at 1.0.0.
            foreach (var product in PackageBuilder.KnownProducts)
            {
                _globalPool[product] = "1.0.0";
            }
        }

        public bool HasGlobalPool
        {
            get { lock (_lock) { return _globalPool.Count > 0; } }
        }

        /// <summary>The global pool's version of the product; sites have no pool of their own here.</summary>
        public string GetPoolVersion(string productName, bool fallbackToGlobal)
        {
            lock (_lock)
            {
                return fallbackToGlobal && _globalPool.TryGetValue(productName, out var version) ? version : null;
            }
        }

        /// <summary>A copy of the stored site, or null.</summary>
        public SiteRecord GetSite(Guid siteId)
        {
            lock (_lock)
            {
                return _sites.TryGetValue(siteId, out var site) ? site.Copy() : null;
            }
        }

        /// <summary>The last code sent to the address (kept after it is verified), or null.</summary>
        public string GetLastOtp(string emailAddress)
        {
            lock (_lock)
            {
                return emailAddress != null && _lastOtps.TryGetValue(emailAddress, out var otp) ? otp : null;
            }
        }

        internal SiteActivationResult Activate(Guid siteId, SiteActivationBody body)
        {
            lock (_lock)
            {
                var now = DateTime.UtcNow;
                if (_sites.TryGetValue(siteId, out var site))
                {
                    if (!string.Equals(site.ClientName, body.ClientName, StringComparison.OrdinalIgnoreCase))
                    {
                        return new SiteActivationResult
                        {
                            IsSuccessful = false,
                            ClientNameMismatch = true,
                            Message = $"Site {siteId} belongs to client '{site.ClientName}', not '{body.ClientName}'."
                        };
                    }
                }
                else
                {
                    site = new SiteRecord
                    {
                        SiteId = siteId,
                        ClientId = Guid.NewGuid(),
                        ClientName = body.ClientName,
                        CreateTimestamp = now
                    };
                    _sites[siteId] = site;
                }

                site.AuthKey = body.AuthKey;
                site.Gcn = body.Gcn;
                site.Enabled = true;
                site.Description = body.ClientName;
                if (!string.IsNullOrWhiteSpace(body.EnvironmentType))
                    site.EnvironmentType = body.EnvironmentType;
                if (body.InstallId.HasValue)
                    site.InstallId = body.InstallId;
                site.ModifyTimestamp = now;

                return new SiteActivationResult { IsSuccessful = true, Message = $"Site {siteId} activated." };
            }
        }

        /// <summary>Runs change on the stored site under the lock (404 when the site is unknown).</summary>
        internal IResult Change(Guid siteId, Func<SiteRecord, IResult> change)
        {
            lock (_lock)
            {
                return _sites.TryGetValue(siteId, out var site)
                    ? change(site)
                    : ManagementApiServer.Error(404, $"Site {siteId} is not activated.");
            }
        }

        internal string SendOtp(string emailAddress)
        {
            var otp = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
            lock (_lock)
            {
                _pendingOtps[emailAddress] = otp;
                _lastOtps[emailAddress] = otp;
            }
            return otp;
        }

        /// <summary>Only the last code sent verifies, once.</summary>
        internal OtpOutcome VerifyOtp(string emailAddress, string otp)
        {
            lock (_lock)
            {
                if (!_pendingOtps.TryGetValue(emailAddress, out var expected))
                    return OtpOutcome.NoCode;
                if (!string.Equals(expected, otp.Trim(), StringComparison.Ordinal))
                    return OtpOutcome.WrongCode;
                _pendingOtps.Remove(emailAddress);
                return OtpOutcome.Verified;
            }
        }

    }

    /// <summary>A stored site; serialized in the SiteModel shape (005) plus the extra fields.</summary>
    public sealed class SiteRecord
    {
        public Guid ClientId { get; set; }
        public Guid SiteId { get; set; }
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public bool Enabled { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? CreateTimestamp { get; set; }
        public Guid ModifiedBy { get; set; }
        public DateTime? ModifyTimestamp { get; set; }
        public string Description { get; set; }
        public string ActiveRelayClient { get; set; }
        public string Environment { get; set; }
        public string EnvironmentType { get; set; }
        public string ClientEmail { get; set; }

        public bool? IsServiceAccountCredentialValid { get; set; }
        public string ClientName { get; set; }
        public string Gcn { get; set; }
        public Guid? InstallId { get; set; }
        public string DatabaseServer { get; set; }
        public string RelayServerName { get; set; }
        public string RelayClientVersion { get; set; }
        public string EhrVersion { get; set; }
        public List<JsonElement> SiteMappings { get; set; } = new();
        public List<JsonElement> PracticeMappings { get; set; } = new();

        [System.Text.Json.Serialization.JsonIgnore]
        public string AuthKey { get; set; }

        public SiteRecord Copy()
        {
            var copy = (SiteRecord)MemberwiseClone();
            copy.SiteMappings = new List<JsonElement>(SiteMappings);
            copy.PracticeMappings = new List<JsonElement>(PracticeMappings);
            return copy;
        }
    }

    internal sealed class SiteActivationBody
    {
        public Guid SiteId { get; set; }
        public string Gcn { get; set; }
        public string ClientName { get; set; }
        public string AuthKey { get; set; }
        public string EnvironmentType { get; set; }
        public Guid? InstallId { get; set; }
    }

    internal sealed class SiteActivationResult
    {
        public bool IsSuccessful { get; set; }
        public string Message { get; set; }
        public string ReasonPhrase { get; set; }
        public bool ClientNameMismatch { get; set; }
    }

    internal sealed class SiteUpdateBody
    {
        public string RelayServerName { get; set; }
        public string DatabaseName { get; set; }
        public string DatabaseServer { get; set; }
        public string RelayClientVersion { get; set; }
        public string Environment { get; set; }
        public string EhrVersion { get; set; }
        public List<JsonElement> SiteMappings { get; set; }
        public List<JsonElement> PracticeMappings { get; set; }
    }

    /// <summary>
    /// Builds a product's package: a placeholder executable named as 006's service class expects
    /// and the configuration file that class edits, holding the keys it writes.
    /// </summary>
    internal static class PackageBuilder
    {
        private sealed record Package(string Executable, Dictionary<string, string> Files);

        private static readonly Dictionary<string, Package> Packages = new(StringComparer.OrdinalIgnoreCase)
        {
            // ApiEdgeService
            ["GalraNo.Api.Edge"] = new("GalraNo.Api.Edge.Host.Service.exe", new()
            {
                ["GalraNo.Api.Edge.Host.Service.exe.config"] = AppConfig(true,
                    "DisableSqlNotifications", "PathPrefix", "SiteId", "InstanceName", "ServiceName", "ApiListenPort",
                    "HostDescription", "FhirServerAddress", "MgmtApiBaseUrl", "EnterpriseApiBaseUrl")
            }),
            // UpdateService
            ["GalraNo.Api.Nexus.UpdateServices"] = new("GalraNo.Api.Nexus.UpdateServices.Host.Service.exe", new()
            {
                ["GalraNo.Api.Nexus.UpdateServices.Host.Service.exe.config"] = AppConfig(true,
                    "SiteId", "ApiVersionUrl", "InstanceName", "ApiListenPort", "MgmtApiUrl", "Environment")
            }),
            // UpdateServicesMonitor
            ["Galrano.Api.Core.Client.Monitor"] = new("Galrano.Api.Core.Client.UpdateServicesMonitor.exe", new()
            {
                ["Galrano.Api.Core.Client.UpdateServicesMonitor.exe.config"] = AppConfig(false,
                    "SiteId", "InstanceName", "ScheduleMinutes")
            }),
            // IdentityProviderService
            ["GalraNo.Api.Core.IdentityManager"] = new("GalraNo.Api.Core.Client.IdentityManager.exe", new()
            {
                ["appsettings.json"] = JsonSettings()
            }),
            // PlsrService
            ["GalraNo.Api.Core.PLSR"] = new("GalraNo.Api.Core.Client.PLSR.exe", new()
            {
                ["appsettings.json"] = JsonSettings()
            }),
            // RelayClientService
            ["Galrano.Api.Core.RelayClient"] = new("GalraNo.Api.Core.Cloud.RelayClient.exe", new()
            {
                ["appsettings.json"] = JsonSettings("HostAddress")
            }),
            // RosettaService: connection string in rosettaSection/database, SiteId and InstanceName in
            // rosettaSection/general; BuildInternalArguments needs Api.agent-options.xml next to it.
            ["GalraNo.Rosetta.Api"] = new("GalraNo.Rosetta.Api.exe", new()
            {
                ["RosettaMgr.Exe.config"] =
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
                    "<configuration>\n" +
                    "  <rosettaSection>\n" +
                    "    <database>\n" +
                    "      <add key=\"Database\" value=\"\" />\n" +
                    "    </database>\n" +
                    "    <general>\n" +
                    "      <add key=\"SiteId\" value=\"\" />\n" +
                    "      <add key=\"InstanceName\" value=\"\" />\n" +
                    "    </general>\n" +
                    "  </rosettaSection>\n" +
                    "</configuration>\n",
                ["Api.agent-options.xml"] =
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<agentOptions />\n"
            })
        };

        public static IEnumerable<string> KnownProducts => Packages.Keys;

        public static byte[] Build(string productName, string version)
        {
            if (productName == null || !Packages.TryGetValue(productName, out var package))
                return null;

            using var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true))
            {
                Add(zip, package.Executable,
                    $"Placeholder for {package.Executable} ({productName} {version}) from the management API stand-in; not a real program.\n");
                foreach (var file in package.Files)
                {
                    Add(zip, file.Key, file.Value);
                }
            }
            return stream.ToArray();
        }

        private static void Add(ZipArchive zip, string name, string content)
        {
            var entry = zip.CreateEntry(name);
            using var writer = new StreamWriter(entry.Open(), new UTF8Encoding(false));
            writer.Write(content);
        }

        /// <summary>A .NET XML config: connectionStrings/add[@name='Main'] and appSettings/add[@key] entries.</summary>
        private static string AppConfig(bool withMainConnectionString, params string[] appSettingKeys)
        {
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n");
            if (withMainConnectionString)
            {
                sb.Append("  <connectionStrings>\n    <add name=\"Main\" connectionString=\"\" />\n  </connectionStrings>\n");
            }
            sb.Append("  <appSettings>\n");
            foreach (var key in appSettingKeys)
            {
                sb.Append("    <add key=\"").Append(key).Append("\" value=\"\" />\n");
            }
            sb.Append("  </appSettings>\n</configuration>\n");
            return sb.ToString();
        }

        /// <summary>appsettings.json with MgmtApiUrl, ConnectionStrings.Main and any extra top-level keys.</summary>
        private static string JsonSettings(params string[] extraKeys)
        {
            var settings = new Dictionary<string, object>
            {
                ["MgmtApiUrl"] = "",
                ["ConnectionStrings"] = new Dictionary<string, string> { ["Main"] = "" }
            };
            foreach (var key in extraKeys)
            {
                settings[key] = "";
            }
            return JsonSerializer.Serialize(settings, new JsonSerializerOptions { WriteIndented = true });
        }
    }
}
