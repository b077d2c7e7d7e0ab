/*
 * Tears down an installation in order. It deactivates active service users one by one,
 * soft-deletes the enterprise API service account, deactivates the site through the management API
 * unless bypassed, then reverts every configured service in parallel and deletes the site
 * authorization key. Each step catches its own exceptions and adds them to a shared
 * InstallationErrorResult, so later steps still run after an earlier one fails. UninstallServices
 * is also called by the installer to roll back, using the installer's own error result.
 */
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.Common.Errors;
using GalraNo.Api.Nexus.Common.Exceptions;
using GalraNo.Api.Nexus.Common.Installation;
using GalraNo.Api.Nexus.Common.Installation.InstallSteps;
using GalraNo.Api.Nexus.Common.Installation.Providers;
using GalraNo.Api.Nexus.Common.Installation.Services;
using GalraNo.Api.Nexus.Common.Manager;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.ServiceManager.Clients;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Engine;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.IoC;
using GalraNo.Api.Nexus.ServiceManager.Manager;
using GalraNo.Api.Nexus.ServiceManager.Views;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ILogger = GalraNo.Api.Common.Logger.ILogger;

namespace GalraNo.Api.Nexus.ServiceManager.InstallationProviders
{
    public class UninstallProvider : IUninstallProvider
    {
        private readonly List<IGalraNoService> _galraNoServices;
        private readonly ILogger _logger;
        private readonly IServiceUserManager _serviceUserManager;
        private readonly IEnterpriseApiServiceAccountEngine _enterpriseApiServiceAccountEngine;
        private readonly IInstallStepsOrder _installStepsOrder;
        /// <summary>
        /// Used for the per-service revert steps. The account and site steps report to the progress
        /// argument of BeginUninstallation instead.
        /// </summary>
        private readonly IProgress<ProgressReporting> _progress;
        private readonly ISiteActivationManager _siteActivationManager;
        private readonly IDatabaseEngine _databaseEngine;
        private readonly IMgmtApiClient _mgmtApiClient;

        public UninstallProvider(List<IGalraNoService> galraNoServices, ILogger logger, IServiceUserManager serviceUserManager, IEnterpriseApiServiceAccountEngine enterpriseApiServiceAccountEngine, IInstallStepsOrder installStepsOrder, IProgress<ProgressReporting> progress, ISiteActivationManager siteActivationManager, IDatabaseEngine databaseEngine, IMgmtApiClient mgmtApiClient)
        {
            _galraNoServices = galraNoServices;
            _logger = logger;
            _serviceUserManager = serviceUserManager;
            _enterpriseApiServiceAccountEngine = enterpriseApiServiceAccountEngine;
            _installStepsOrder = installStepsOrder;
            _progress = progress;
            _siteActivationManager = siteActivationManager;
            _databaseEngine = databaseEngine;
            _mgmtApiClient = mgmtApiClient;
        }

        /// <summary>
        /// The account steps are synchronous and finish before the site is deactivated and the
        /// services are reverted.
        /// </summary>
        public async Task BeginUninstallation(IProgress<ProgressReporting> progress)
        {
            var installerErrors = new InstallationErrorResult();
            UnregisterServiceAccounts(progress, installerErrors);
            UnregisterEnterpriseApiServiceAccounts(progress, installerErrors);
            // A missing or invalid setting parses as false, so the site is deactivated by default.
            bool.TryParse(ConfigurationManager.AppSettings["BypassSiteActivation"], out bool byPassSiteActivation);
            
            if (!byPassSiteActivation)
            {
                await DeactivateSite(progress, installerErrors).ConfigureAwait(false);
            }

            await UninstallServices(installerErrors).ConfigureAwait(false);

            // Errors from every step are thrown together as one InstallerException; with no errors
            // the method returns normally.
            if (!installerErrors.Exceptions.IsEmpty)
            {
                throw new InstallerException(installerErrors.Exceptions.ToList());
            }
        }

        public async Task UninstallServices(InstallationErrorResult installerErrors)
        {
            var tasks = new List<Task>();

            // Every service in the injected list is reverted, with no IsLegacyService filter.
            foreach (var service in _galraNoServices)
            {
                tasks.Add(Task.Run(async () =>
                {
                    try
                    {
                        // A fresh ProcessComponent is built per service over the ordered uninstall
                        // list. A Failure status copies its Log entries into the shared errors.
                        using var context = new InstallStepsContext(service) { IsUninstall = true };
                        var result = await new GalraNo.Api.Nexus.Common.Installation.InstallSteps.ProcessComponent(_progress, _logger)
                        {
                            Components = _installStepsOrder.OrderedUninstallList,
                        }.Revert(context).ConfigureAwait(false);
                        if (result.Status == OperationStatus.Failure)
                        {
                            foreach (var error in result.Log)
                            {
                                installerErrors.Exceptions.Enqueue(error);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from one service's revert is recorded under that service's
                        // GatewayProductName, and the other services keep going.
                        HandleUninstallExceptions(ex, installerErrors, service.GatewayProductName);
                    }
                }));
            }
            await Task.WhenAll(tasks).ConfigureAwait(false);
            // The key is deleted only after all reverts finish, whether or not some of them
            // failed.
            _siteActivationManager.DeleteAuthorizationKey();
        }

        private void UnregisterEnterpriseApiServiceAccounts(IProgress<ProgressReporting> progress, InstallationErrorResult installerErrors)
        {
            try
            {
                progress.Report(new ProgressReporting(15, $@"Deactivating Enterprise API Service Accounts", ServiceType.EnterpriseApiWorker));
                _enterpriseApiServiceAccountEngine.SoftDeleteEnterpriseApiServiceAccount();
            }
            catch (Exception ex)
            {
                HandleUninstallExceptions(ex, installerErrors, "Deactivating Service User");
            }
        }

        private void UnregisterServiceAccounts(IProgress<ProgressReporting> progress, InstallationErrorResult installerErrors)
        {
            try
            {
                // A failure reading the GCN, site id or user list goes to the outer catch and
                // skips every user. A failure for one user is caught inside the loop, and the loop
                // continues.
                var gcn = _databaseEngine.GetGcn();
                var siteId = _databaseEngine.GetSiteId(gcn);
                progress.Report(new ProgressReporting(10, $@"Deactivating Service Accounts", ServiceType.EnterpriseApiWorker));
                // Only users whose ActiveStatus is true are deactivated.
                var users = _serviceUserManager.GetServiceUsers(siteId, gcn).Where(x => x.ActiveStatus == true).ToList();
                foreach (var user in users)
                {
                    try
                    {
                        progress.Report(new ProgressReporting(10, $@"Deactivating Service Accounts {user.EnterpriseName} {user.PracticeName}", ServiceType.EnterpriseApiWorker));
                        user.ActiveStatus = false;
                        _logger.Debug($@"Calling IServiceUserManager.AddServiceUser to deactivate service user from enterprise {user.EnterpriseId}/practice {user.PracticeId}.");
                        var userProgress = new Progress<string>();
                        // A null result is logged as a failure but not added to the errors.
                        var updatedUser = _serviceUserManager.UpdateServiceUserStatus(user, siteId, gcn, userProgress);
                        _logger.Debug(updatedUser == null
                            ? $@"Failed to deactivate service user from enterprise {user.EnterpriseId}/practice {user.PracticeId}."
                            : $@"Successfully deactivated service user from enterprise {user.EnterpriseId}/practice {user.PracticeId}.");

                        if (updatedUser != null)
                        {
                            progress.Report(new ProgressReporting(10, $@"Successfully deactivated service user from enterprise {user.EnterpriseId}/practice {user.PracticeId}.", ServiceType.EnterpriseApiWorker));
                        }
                    }
                    catch (Exception ex)
                    {
                        HandleUninstallExceptions(ex, installerErrors, $"Error occurred while deactivating service user from enterprise {user.EnterpriseName} and practice {user.PracticeName}");
                    }
                }
            }
            catch (Exception ex)
            {
                HandleUninstallExceptions(ex, installerErrors, "Deactivating Service User");
            }
        }

        private async Task DeactivateSite(IProgress<ProgressReporting> progress, InstallationErrorResult installerErrors)
        {
            try
            {
                progress.Report(new ProgressReporting(95, $@"Deactivating Site", ServiceType.EnterpriseApiWorker));
                // The site id is read here with the parameterless GetSiteId, then the management
                // API deactivates that site.
                await _mgmtApiClient.DeactivateSite(_databaseEngine.GetSiteId()).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                HandleUninstallExceptions(ex, installerErrors, "Deactivating Site");
            }
        }

        /// <summary>
        /// The name is placed into a fixed message. For example, the caller passing "Deactivating
        /// Site" produces "Error occurred while uninstalling Deactivating Site". An
        /// InstallerException instead contributes its own errors and ignores the name.
        /// </summary>
        private void HandleUninstallExceptions(Exception exception, InstallationErrorResult installerErrors, string serviceName)
        {
            if (exception is InstallerException installerException)
            {
                foreach (var error in installerException.Errors)
                {
                    installerErrors.Exceptions.Enqueue(error);
                }
                return;
            }
            installerErrors.Exceptions.Enqueue(new InstallerError
            {
                Message = $"Error occurred while uninstalling {serviceName}",
                Details = exception.Message,
                Exception = exception
            });
        }
    }
}
