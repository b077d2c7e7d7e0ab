/*
 * Builds signed authorization headers for a cloud gateway request made on behalf of a site. It
 * reads the stored auth key from the installer repository's configuration options, then hands the
 * site id, key, method and URL to an AuthorizationProvider backed by a SignatureProvider. Failures
 * are logged and reported as a null result rather than an exception.
 */
using GalraNo.Api.Nexus.ServiceManager.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Api.Nexus.ServiceManager.Data.Model;
using GalraNo.Api.Nexus.ServiceManager.Engine.Extensions;
using GalraNo.Api.Nexus.ServiceManager.Repository;
using StructureMap;
using GalraNo.Api.Common.Authentication;

namespace GalraNo.Api.Nexus.ServiceManager.Engine;

public class CloudAuthorizationSigGeneratorEngine : ICloudAuthorizationSigGeneratorEngine
{
    private readonly IContainer _container;

    private readonly ILogger _logger;

    public CloudAuthorizationSigGeneratorEngine(IContainer container,ILogger logger)
    {
        _container = container;
        _logger = logger;
    }
    /// <summary>
    /// Returns null in two cases: when siteId is null, empty or whitespace, and when no non-blank
    /// auth key is stored. Callers must check for null.
    /// </summary>
    public Dictionary<string, string> GenerateAuthHeaders(string url, string method, string siteId)
    {
        if (string.IsNullOrWhiteSpace(siteId)) {
            _logger.Error("Invalid site id.");
            return null;
        }
        string authKey;
        // The repository is resolved from the container on each call and disposed as soon as the
        // key has been read.
        using (var installerRepository = _container.GetInstance<IInstallerRepository>())
        {
            // FirstOrDefault takes the first option matching all three filters; with no match the
            // key is null and the check below rejects it.
            authKey = installerRepository.GetConfigurationOptions()
                .WithAppName("API")
                .WithInstanceName("CloudGateway")
                .WithKeyName("AuthKey").FirstOrDefault()?.OptionValue;
            _logger.Debug("Got the Auth Key for the site id " + siteId);
        }
        if(string.IsNullOrWhiteSpace(authKey))
        {
            _logger.Error("Unable to get the Aauth Key from client Db");
            return null;
        }
        // The site id serves as both Email and UserName, and the auth key as Password. RequestDate
        // is UTC to whole seconds, with no fraction or offset suffix.
        var authRequest = new AuthorizationRequest
        {
            Body = null,
            Email = siteId,
            Password = authKey,
            Method = method,
            ProductId = "API Installer",
            RequestDate = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss"),
            Schema = AuthorizationHeaderSchema.NgDeveloper,
            UserName = siteId,
            Url = url
        };

        var authProvider = new AuthorizationProvider(new SignatureProvider());

        return authProvider.GenerateAuthHeaders(authRequest);
    }
}
