/*
 * Describes the monitor service that runs beside the update-services host. It uses no database, so
 * its connection lookups return empty values and its connection check always passes. Before
 * install, its config receives only the site id, the server.database instance name and a fixed
 * five-minute schedule. During install it waits until UpdateService has a service controller, then
 * gives that service up to three minutes to reach Running and tries one start if it is found
 * stopped. The controller obtained during the wait is disposed on every exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Xml;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Common.Providers.FileSystem;
using GalraNo.Api.Nexus.Common.Utils;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.Common.Validation;

namespace GalraNo.Api.Nexus.Common.Installation.Services
{
    public class UpdateServicesMonitor : GalraNoService
    {
        private readonly IConfigurationFileProvider _configurationFileProvider;
        private readonly ILogger _logger;
        private readonly IServiceInformationHelper _serviceInformationHelper;

        public UpdateServicesMonitor(IConfigurationFileProvider configurationFileProvider,
            ILogger logger,
            IServiceInformationHelper serviceInformationHelper)
        {
            _configurationFileProvider = configurationFileProvider;
            _logger = logger;
            _serviceInformationHelper = serviceInformationHelper;
        }

        #region Properties

        /// <summary>
        /// These four get-only properties have no initializer, so each is null for this service.
        /// </summary>
        public override string ConnectionStringTree { get; }

        public override string DatabaseConnectionStringKey { get; }

        public override string DatabaseConnectionStringValue { get; }

        public override string ConnectionStringAttribute { get; }

        public override string ExecutableName => "Galrano.Api.Core.Client.UpdateServicesMonitor.exe";

        public override string GatewayProductName => "Galrano.Api.Core.Client.Monitor";

        public override string ProductName => "Monitor Service";

        public override string ProcessName => "Galrano.Api.Core.Client.UpdateServicesMonitor";

        public override Enums.ServiceType ServiceType => Enums.ServiceType.UpdateServicesMonitor;

        public override bool IsTopShelf => true;

        #endregion

        /// <summary>
        /// Always true, whatever string is passed, since there is no database to reach.
        /// </summary>
        public override bool CheckConnection(string connectionString)
        {
            return true;
        }

        public override string GetConnectionString(string configurationFilePath)
        {
            return string.Empty;
        }

        public override string ConfigurationFileName => "Galrano.Api.Core.Client.UpdateServicesMonitor.exe.config";

        public override void WriteToConfigurationFileBeforeInstall(DatabaseConnectionComponents databaseSettings, ProductVersionResponse productResponse, string configurationFilePath, string serviceName, string siteId)
        {
            Check.Argument.IsNotNullOrWhiteSpace(configurationFilePath, nameof(configurationFilePath));
            Check.Argument.IsNotNullOrWhiteSpace(serviceName, nameof(serviceName));
            Check.Argument.IsNotNullOrWhiteSpace(siteId, nameof(siteId));

            // Unlike UpdateService, no connection string, port or environment URLs are written;
            // only the three app settings below.
            XmlDocument xmldoc = _configurationFileProvider.SetUpXmlDocument(configurationFilePath);

            _logger.Debug("IConfigurationFileEngine.UpdateAppSettingConfigurationFile(xmlDocument, SiteId, " + siteId + ", configurationFilePath)");
            _configurationFileProvider.UpdateAppSettingConfigurationFile(xmldoc, "SiteId", siteId, configurationFilePath);

            _logger.Debug("Calling IConfigurationFileEngine.UpdateAppSettingConfigurationFile(xmlDocument, InstanceName, "
                           + databaseSettings.LicensedServerNameEscaped + "." + databaseSettings.Database + ", configurationFilePath)");
            _configurationFileProvider.UpdateAppSettingConfigurationFile(xmldoc, "InstanceName", databaseSettings.LicensedServerNameEscaped + "." +
                                                                                                 databaseSettings.Database, configurationFilePath);
            // ScheduleMinutes is written as the fixed text "5".
            _configurationFileProvider.UpdateAppSettingConfigurationFile(xmldoc, "ScheduleMinutes", "5", configurationFilePath);
        }

        public override void WaitForServicesToInstall(CancellationToken cancellationToken, List<IGalraNoService> galraNoServices, string licensedServerNameEscaped, string databaseName, string siteId)
        {
            ServiceController service = null;

            try
            {
                //Wait for Update Services to be installed before doing anything or logic will cause an infinite loop;
                IGalraNoService updateServices = galraNoServices.SingleOrDefault(x => typeof(UpdateService) == x.GetType());

                // When the list holds no UpdateService, service stays null and both wait loops are
                // skipped, so the method returns at once.
                if (updateServices != null)
                {
                    // A null information result passes a null name to GetServiceController, and
                    // the loop repeats for as long as no controller comes back.
                    while (service == null)
                    {
                        ServiceInfo updateServicesInstalled = _serviceInformationHelper.GetServiceInformation(updateServices.GatewayProductName, licensedServerNameEscaped, databaseName, siteId);
                        service = _serviceInformationHelper.GetServiceController(updateServicesInstalled?.Name);
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }

                // The three-minute window starts only after the controller is found, so the whole
                // wait can take longer than three minutes.
                DateTime timeout = DateTime.Now.AddMinutes(3);
                // Refresh is needed on each pass because ServiceController caches Status; without
                // it, the loop would never see the change to Running.
                while (service != null && service.Status != ServiceControllerStatus.Running)
                {
                    //The Update Service should be running in 3 minutes max.
                    if (DateTime.Now > timeout)
                    {
                        service.Refresh();

                        //Break out If is starting.
                        if (service.Status != ServiceControllerStatus.Stopped)
                        {
                            break;
                        }

                        //If Stopped. Let's try to start it.
                        _logger.Warn("Service: " + updateServices.GatewayProductName + " seems to have stopped. Attempting to start it.");
                        // One start attempt is made, followed by up to three more minutes of
                        // waiting for Running. A WaitForStatus failure, including its timeout, is
                        // logged and the method returns; an exception from Start itself is not
                        // caught here.
                        service.Start();
                        try
                        {
                            service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(3));
                            return;
                        }
                        catch (Exception exception)
                        {
                            _logger.Error(exception);
                            return;
                        }
                    }
                    cancellationToken.ThrowIfCancellationRequested();
                    service.Refresh();
                }
            }
            finally
            {
                // Runs on every exit, including cancellation exceptions and early returns.
                service?.Dispose();
            }
        }
    }
}
