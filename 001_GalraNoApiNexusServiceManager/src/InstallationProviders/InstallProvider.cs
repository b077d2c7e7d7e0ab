/*
 * Runs an installation for a new environment. It performs the prerequisites, then resets the site
 * authorization key: either it generates a new key locally or it activates the site remotely. It
 * may also update the SmartStyle URL. It then installs every non-legacy service in parallel
 * through the common install provider, and all task errors go into one shared
 * InstallationErrorResult. If any service fails, everything is uninstalled and the error page is
 * shown. On success it updates the active relay client, then activates inactive service users in
 * parallel while writing the FHIR URL read from the exe configuration. Finally it navigates either
 * to patient API access configuration or back to the environments page.
 */
using GalraNo.Api.Nexus.ApiGateway.Models;
using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.Common.Environments;
using GalraNo.Api.Nexus.Common.Errors;
using GalraNo.Api.Nexus.Common.Exceptions;
using GalraNo.Api.Nexus.Common.Helpers;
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
using GalraNo.Api.Nexus.ServiceManager.Model;
using GalraNo.Api.Nexus.ServiceManager.Settings;
using GalraNo.Api.Nexus.ServiceManager.Views;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using SiteModel = GalraNo.Api.Nexus.ApiGateway.Models.SiteModel;

namespace GalraNo.Api.Nexus.ServiceManager.InstallationProviders
{
    public class InstallProvider : IInstallProvider
    {
        private readonly ILogger _logger;
        private readonly ISiteManager _siteManager;
        private readonly IPrerequisitesManager _preRequisitesManager;
        /// <summary>
        /// Install uses only entries whose IsLegacyService is false; the full list is kept here.
        /// </summary>
        private readonly List<IGalraNoService> _galraNoServices;
        private readonly INewEnvironment _newEnvironment;
        private readonly IMgmtApiClient _managementApiClient;
        private readonly IDatabaseEngine _databaseEngine;
        private readonly IApplicationDispatcherWrapper _applicationDispatcherWrapper;
        private readonly INavigationProvider _navigationProvider;
        private readonly IUninstallProvider _uninstallProvider;
        private readonly GalraNo.Api.Nexus.Common.Installation.Providers.IInstallProvider _commonInstallProvider;
        private readonly ISettingsFactory _settingsFactory;
        private readonly IVolatileCache _volatileCache;
        private readonly IServiceUserManager _serviceUserManager;
        /// <summary>
        /// Receives the patient-access progress messages, both from BeginInstallation and from the
        /// activation tasks started in RegisterServiceAccounts.
        /// </summary>
        private readonly IProgress<ProgressReporting> _progress;
        private readonly ICurrentEnvironment _currentEnvironment;
        private readonly ISiteActivationManager _siteActivationManager;
        private readonly IInstallInfoProvider _installInfoProvider;

        public InstallProvider(IPrerequisitesManager preRequisitesManager, List<IGalraNoService> galraNoServices,
            ISiteManager siteManager, ILogger logger, INewEnvironment newEnvironment, IMgmtApiClient managementApiClient, IDatabaseEngine databaseEngine, IApplicationDispatcherWrapper applicationDispatcherWrapper, INavigationProvider navigationProvider, IUninstallProvider uninstallProvider, GalraNo.Api.Nexus.Common.Installation.Providers.IInstallProvider commonInstallProvider, ISettingsFactory settingsFactory, IVolatileCache volatileCache, IServiceUserManager serviceUserManager, IProgress<ProgressReporting> progress, ICurrentEnvironment currentEnvironment, ISiteActivationManager siteActivationManager, IInstallInfoProvider installInfoProvider)
        {
            _preRequisitesManager = preRequisitesManager;
            _galraNoServices = galraNoServices;
            _siteManager = siteManager;
            _logger = logger;
            _newEnvironment = newEnvironment;
            _managementApiClient = managementApiClient;
            _databaseEngine = databaseEngine;
            _applicationDispatcherWrapper = applicationDispatcherWrapper;
            _navigationProvider = navigationProvider;
            _uninstallProvider = uninstallProvider;
            _commonInstallProvider = commonInstallProvider;
            _settingsFactory = settingsFactory;
            _volatileCache = volatileCache;
            _serviceUserManager = serviceUserManager;
            _progress = progress;
            _currentEnvironment = currentEnvironment;
            _siteActivationManager = siteActivationManager;
            _installInfoProvider = installInfoProvider;
        }

        /// <summary>
        /// Errors are not thrown to the caller. They end in navigation to the error page, except
        /// those raised by the uninstall or navigation calls inside the catch block itself.
        /// </summary>
        public async Task BeginInstallation()
        {
            // One result object is shared by every parallel service task and later by
            // RegisterServiceAccounts, so its Exceptions collection is written from several tasks
            // at once.
            var installerErrorResult = new InstallationErrorResult();
            try
            {
                _preRequisitesManager.PerformPrerequisitesOperations();
                // TryParse leaves the flag false when the setting is missing or not a valid
                // boolean, so by default both site activation and the SmartStyle URL update run.
                bool.TryParse(ConfigurationManager.AppSettings["BypassSiteActivation"], out bool byPassSiteActivation);
                bool.TryParse(ConfigurationManager.AppSettings["ByPassSmartStyleUrlUpdate"],
                        out bool byPassSmartStyleUrlUpdate);
                var instanceName = _volatileCache.InstanceName;
                var databaseSetting = _settingsFactory.GetOrCreateSetting<IApiDatabase>(instanceName);

                // The environment name is lowered before matching. For example, "Staging2" gives
                // "Stage", "Staging" gives "QA" and "Development" gives "Dev". Any other name,
                // including "production", falls through to "Prod".
                var environmentType = _currentEnvironment.GetCurrentEnvironment().Environment.ToLower() switch
                {
                    "staging2" => "Stage",
                    "staging" => "QA",
                    "development" => "Dev",
                    _ => "Prod"
                };

                //Remove Site Auth key
                _siteActivationManager.DeleteAuthorizationKey();
                // The old key is deleted in both branches. With the bypass, a new key is generated
                // locally; otherwise the site is activated with the instance's database settings.
                if (byPassSiteActivation)
                {
                    //Generate and add Site Auth key
                    _siteActivationManager.GenerateAndAddAuthorizationKey();
                }
                else
                {
                    // The environment label is the mapped short name, while the production flag
                    // comes from the stored database setting, not from the current environment
                    // name.
                    var activationResult = await _siteManager.ActivateSite(databaseSetting.Database,
                            databaseSetting.LicensedServerName, environmentType,
                            databaseSetting.ProdInstance ? "Production" : "Non Production", databaseSetting.DatabaseVersion)
                        .ConfigureAwait(false);

                    // A failed activation becomes a plain Exception carrying the generated error
                    // text. The outer catch then records it, uninstalls the services and shows the
                    // error page.
                    if (!activationResult.IsSuccessful)
                    {
                        _logger.Info("Site activation is unsuccessful.");
                        var exceptionMessage =
                            activationResult.GenerateErrorMessage();
                        throw new Exception(exceptionMessage.ToString());
                    }
                }

                // Failures in the SmartStyle URL update are only logged and never stop the
                // installation.
                if (!byPassSmartStyleUrlUpdate)
                {
                    try
                    {
                        _siteManager.UpdateSmartStyleUrl();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("There was an unhandled exception while updating the SmartStyleUrl.", ex);
                    }
                }

                var serviceAccountSetting = _settingsFactory.GetOrCreateSetting<IServiceAccount>(instanceName);
                // A "localhost" domain is replaced with ".", the local-machine form of a Windows
                // account domain; any other domain is passed through unchanged.
                var domainAccountCredentials = new DomainAccountCredentials
                {
                    ServiceAccountDomain = serviceAccountSetting.ServiceAccountDomain == "localhost" ? "." : serviceAccountSetting.ServiceAccountDomain,
                    ServiceAccountName = serviceAccountSetting.ServiceAccountName,
                    ServiceAccountPassword = serviceAccountSetting.ServiceAccountPassword,
                    ServiceAccountType = serviceAccountSetting.ServiceAccountType
                };
                var installationServiceList = _galraNoServices.Where(x=> !x.IsLegacyService).ToList();
                // The key is read after the delete/generate or activation step above, so every
                // service receives whatever key that step left in place.
                var authorizationKey = _siteActivationManager.GetAuthorizationKey();
                var installationDrive = _installInfoProvider.GetInstallationDrive();

                // One task per service. The tasks run concurrently and share the same credentials,
                // key and drive values.
                var tasks = new List<Task>();

                // The same token source is passed to every service install, so a cancellation
                // triggered inside one install reaches all the others. It is disposed only after
                // every task has finished.
                using (var cancellationTokenSource = new CancellationTokenSource())
                {
                    foreach (var service in installationServiceList)
                    {
                        tasks.Add(Task.Run(async () =>
                        {
                            // The context is disposed when the lambda ends, after that service's
                            // install has returned.
                            using var installStepsContext = new InstallStepsContext(service)
                            {
                                DomainAccountCredentials = domainAccountCredentials,
                                AuthorizationKey = authorizationKey,
                                InstallationDrive = installationDrive
                            };
                            var result = await _commonInstallProvider
                                .BeginInstallation(installStepsContext, cancellationTokenSource).ConfigureAwait(false);
                            // A failing task only ever sets the shared flag to true and copies its
                            // errors; a successful task adds nothing.
                            if (result.HasInstallationFailed)
                            {
                                installerErrorResult.HasInstallationFailed = true;
                                foreach (var error in result.Exceptions)
                                {
                                    installerErrorResult.Exceptions.Enqueue(error);
                                }
                                return;
                            }
                        }));
                    }

                    // If a task throws instead of returning a failed result, WhenAll rethrows it
                    // into the outer catch, which also uninstalls everything.
                    await Task.WhenAll(tasks).ConfigureAwait(false);
                }

                // UninstallServices adds its own revert errors to the same result before the list
                // is copied for the error page, so the page shows both install and uninstall
                // errors.
                if (installerErrorResult.HasInstallationFailed)
                {
                    await _uninstallProvider.UninstallServices(installerErrorResult)
                        .ConfigureAwait(false);
                    _navigationProvider.Load<ErrorList, InstallerErrorDetails>(new InstallerErrorDetails
                    {
                        Errors = installerErrorResult.Exceptions.ToList(),
                        BackPageType = typeof(Environments)
                    });
                    return;
                }

                // The site id is looked up through the GCN. A false return from the relay client
                // update is only logged, and installation continues.
                var gcn = _databaseEngine.GetGcn();
                var siteId = _databaseEngine.GetSiteId(gcn);
                if (!await _managementApiClient.UpdateActiveRelayClient(siteId, Environment.MachineName)
                        .ConfigureAwait(false))
                {
                    _logger.Error(
                        $"Unable to make the call to the management API in order to update the attached active relay client to the site : {siteId}");
                }

                // The flag is cleared before account registration, so it stays cleared even if
                // registration fails below.
                _newEnvironment.AddNewEnvironment = false;

                // Progress is reported at 50 before and 100 after, and each activated user reports
                // 95 in between.
                _progress.Report(new ProgressReporting(50, "Registering Patient Access Accounts", ServiceType.PatientAccess));
                await RegisterServiceAccounts(gcn, siteId, installerErrorResult).ConfigureAwait(false);
                _progress.Report(new ProgressReporting(100, "Registered Patient Access Accounts", ServiceType.PatientAccess));

                // A patient-access failure shows the error page without uninstalling, so the
                // installed services remain in place.
                if (installerErrorResult.HasPatientAccessFailed)
                {
                    _navigationProvider.Load<ErrorList, InstallerErrorDetails>(new InstallerErrorDetails
                    {
                        Errors = installerErrorResult.Exceptions.ToList(),
                        BackPageType = typeof(Environments)
                    });
                    return;
                }
                // If patient API access is still to be configured, navigation goes back to the
                // Operation page and then loads the configuration page. Otherwise it goes back to
                // Environments.
                if (_newEnvironment.ConfigurePatientApiAccess)
                {
                    _applicationDispatcherWrapper.Back<Operation, string>("IInstallProvider");
                    _applicationDispatcherWrapper.Load<ConfigurePatientApiAccess>();
                    return;
                }
                _applicationDispatcherWrapper.Back<Environments>();
            }
            catch (Exception ex)
            {
                // Any exception from the steps above, including a failed activation or a FHIR URL
                // error, is recorded as one InstallerError whose Message and Details are both the
                // exception message. Then all services are uninstalled.
                _logger.Error(ex);
                installerErrorResult.Exceptions.Enqueue(new InstallerError
                {
                    Exception = ex,
                    Message = ex.Message,
                    Details = ex.Message
                });
                await _uninstallProvider.UninstallServices(installerErrorResult).ConfigureAwait(false);
                _navigationProvider.Load<ErrorList, InstallerErrorDetails>(new InstallerErrorDetails
                {
                    Errors = installerErrorResult.Exceptions.ToList(),
                    BackPageType = typeof(Environments)
                });
            }
        }

        /// <summary>
        /// Returns the site model fetched by id and key unchanged; no environment mapping happens
        /// here.
        /// </summary>
        public async Task<SiteModel> GetEnvironmentType(string siteId, string authKey)
        {
            return await _siteManager.GetSiteById(siteId, authKey).ConfigureAwait(false);
        }

        /// <summary>
        /// Activates only users whose ActiveStatus is false, one task each. UpdateFhirUrl runs on
        /// the calling thread while those tasks are in flight, and an exception it throws escapes
        /// once the tasks are awaited.
        /// </summary>
        private async Task RegisterServiceAccounts(int gcn, string siteId, InstallationErrorResult installerErrors)
        {
            // Holds one task per inactive user; all of them are awaited in the finally block
            // below.
            var tasks = new List<Task>();

            // Only users with ActiveStatus false are activated; already-active users are skipped.
            var users = _serviceUserManager.GetServiceUsers(siteId, gcn).Where(x => x.ActiveStatus == false).ToList();
            var count = 0;
            foreach (var user in users)
            {
                // The number is copied into a per-iteration local, so each task logs its own
                // position: the first user logs #1, the second #2, even though the tasks finish in
                // any order.
                var index = ++count;
                _logger.Debug($@"Kicking off service account activation task #{index}.");
                tasks.Add(Task.Run(() =>
                {
                    try
                    {
                        // The status is set on the user object before the update call and stays
                        // true in memory even if the call throws.
                        user.ActiveStatus = true;
                        var progress = new Progress<string>();
                        // A null result is only logged. It is not recorded as an error, so
                        // HasPatientAccessFailed stays false for that user.
                        var result = _serviceUserManager.UpdateServiceUserStatus(user, siteId, gcn, progress, user.UserId);
                        if (result != null)
                        {
                            _progress.Report(new ProgressReporting(95, $@"Successfully activated service user from enterprise {user.EnterpriseId}/practice {user.PracticeId}.", ServiceType.PatientAccess));
                            _logger.Debug($@"Service account activated: enterprise {user.EnterpriseId}/practice {user.PracticeId}.");
                        }
                        else
                        {
                            _logger.Debug($@"Service account returned as null for {user.EnterpriseId}/practice {user.PracticeId}.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Each user's failure is caught inside its own task, so the other
                        // activations still run.
                        HandlePatientAccessExceptions(ex, installerErrors, "Error occurred while Activating Service User");
                    }
                    _logger.Debug($@"Service account activation task #{index} complete.");
                }));
            }
            try
            {
                UpdateFhirUrl();
            }
            finally
            {
                _logger.Debug($@"Waiting for {tasks.Count} service account activation tasks to complete...");
                await Task.WhenAll(tasks).ConfigureAwait(false);
            }
            _logger.Debug($@"Service account activation tasks complete.");
        }
        /// <summary>
        /// Sets the patient-access flag rather than HasInstallationFailed, which is why
        /// BeginInstallation shows these errors without uninstalling. An InstallerException
        /// contributes its own errors and drops the message argument. Any other exception becomes
        /// one error built from the message and the exception text.
        /// </summary>
        private void HandlePatientAccessExceptions(Exception exception, InstallationErrorResult installerErrors, string message)
        {
            installerErrors.HasPatientAccessFailed = true;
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
                Message = message,
                Details = exception.Message,
                Exception = exception
            });
        }
        /// <summary>
        /// Picks the section group named "Production" or "Testing" from the entry assembly's
        /// configuration file. Each section's raw XML is loaded, and each child of its root element
        /// adds an entry. The key is the root element's name and the value is the child's second
        /// attribute, so each section root must hold a single child; a second child would repeat
        /// the key and Add would throw.
        /// </summary>
        private void UpdateFhirUrl()
        {
            var environmentType = _currentEnvironment.GetCurrentEnvironment().Environment.ToLowerInvariant();
            // Only an environment named "production", in any case, uses the Production group.
            // Staging, staging2, development and everything else use Testing.
            var environment = string.Equals(environmentType, "Production", StringComparison.InvariantCultureIgnoreCase) ? "Production" : "Testing";
            Dictionary<string, string> ehrServicesUrl = new Dictionary<string, string>();
            ConfigurationSectionGroup siteConfigurationSectionGroup = ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetEntryAssembly().Location).SectionGroups[environment];
            // Without a matching section group, the method returns without writing any FHIR URL.
            if (siteConfigurationSectionGroup == null)
            {
                return;
            }
            // One XmlDocument is reused; each LoadXml call replaces the previous section's
            // content.
            System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
            foreach (ConfigurationSection configurationSection in siteConfigurationSectionGroup.Sections)
            {
                xmlDocument.LoadXml(configurationSection.SectionInformation.GetRawXml());
                foreach (System.Xml.XmlNode node in xmlDocument.ChildNodes[0])
                {
                    ehrServicesUrl.Add(node.ParentNode.Name, node.Attributes![1].Value);
                }
            }

            // Production reads the "Production" entry, staging2 reads "Staging", and every other
            // Testing environment reads "QA". For example, "Development" gives the Testing group
            // and then the "QA" entry. First throws InvalidOperationException when the key is
            // absent, and that exception escapes through RegisterServiceAccounts.
            var ehrFhirUrl = "";
            if (environment == "Production")
            {
                ehrFhirUrl = ehrServicesUrl.First(x => x.Key == environment).Value;
            }
            else
            {
                if (environmentType == "staging2")
                {
                    ehrFhirUrl = ehrServicesUrl.First(x => x.Key == "Staging").Value;
                }
                else
                {
                    ehrFhirUrl = ehrServicesUrl.First(x => x.Key == "QA").Value;
                }
                
            }

            // Stores the selected URL in the database.
            _databaseEngine.AddEhrFhirUrl(ehrFhirUrl);
        }
    }
}
