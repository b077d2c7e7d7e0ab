/*
 * Asks the install manager which product version to install for this service, using the request
 * from CreateProductVersionRequestStep and an authorization key, and stores the response on the
 * context. A missing response, or one without a package download URL, comes back as a Failure
 * state with one error, which makes ProcessComponent roll back. Revert does nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GalraNo.Api.Nexus.Common.DataAccess;
using GalraNo.Api.Nexus.Common.Exceptions;
using GalraNo.Api.Nexus.Common.Installation.Managers;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Installation.InstallSteps
{
    public class RequestVersionToInstallStep : IRequestVersionToInstallStep 
    {
        private readonly IInstallManager _installManager;
        private readonly IInstallDataAccess _installDataAccess;

        public RequestVersionToInstallStep(IInstallManager installManager, IInstallDataAccess installDataAccess)
        {
            _installManager = installManager;
            _installDataAccess = installDataAccess;
        }

        public DeploymentProcessState Execute(InstallStepsContext request, CancellationToken cancellationToken)
        {
            // An authorization key already on the context is used first; the stored key is read
            // only when that key is null.
            string authKey = request.AuthorizationKey ?? _installDataAccess.GetAuthKey();

            var productVersionResponse = _installManager.GetProductVersionResponse(request.ProductVersionRequest, request.Service.ServiceName, request.Service.ServiceType, authKey);

            // A whitespace-only URL counts as missing. The null-conditional accesses below let the
            // error be built even when no response came back, leaving the code, reason and
            // exception empty.
            if (productVersionResponse == null || string.IsNullOrWhiteSpace(productVersionResponse.PackageDownloadUrl))
            {
                return new DeploymentProcessState
                {
                    Status = OperationStatus.Failure,
                    Log = new List<Nexus.Common.Errors.InstallerError>
                    {
                        new Nexus.Common.Errors.InstallerError
                        {
                            Message = $" Cannot find a version of {request.Service.ServiceName} to install.",
                            Details = $"Response code was:{productVersionResponse?.StatusCode}.\nReason phrase: {productVersionResponse?.ReasonPhrase}.\nStackTrace: {Environment.StackTrace}",
                            Exception = productVersionResponse?.Exception
                        }
                    }
                };
            }

            // The response is set only on success, so later steps never receive one from this step
            // without a download URL.
            request.ProductVersionResponse = productVersionResponse;
            return new DeploymentProcessState();
        }

        public DeploymentProcessState Revert(InstallStepsContext request)
        {
            return new DeploymentProcessState();
        }

        public string InstallMessage { get { return "Requesting Version To Install"; } }
        public string UninstallMessage { get; }
        public int Progress { get; set; }
    }
}
