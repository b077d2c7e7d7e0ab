/*
 * Windows service lookups for the install: a ServiceController by name, and ServiceInfo lists or
 * single entries keyed by gateway, escaped licensed server name, database and site id. It also
 * gives the service directory and the company name, and waits for update services to uninstall.
 */
using System.Collections.Generic;
using System.ServiceProcess;
using GalraNo.Api.Nexus.Common.Installation.Services;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Helpers
{
  public interface IServiceInformationHelper
  {
    ServiceController GetServiceController(string serviceName);
    void WaitForUpdateServicesToUninstall(List<IGalraNoService> galraNoServices, string licensedServerNameEscaped, string database, string siteId);
    List<ServiceInfo> LoadServices();
    string GetCompanyName();
    List<ServiceInfo> GetServices();
    ServiceInfo GetServiceInformation(string gatewayName, string licensedServerNameEscaped, string database, string siteId);
    string GetServiceDirectory(ServiceInfo serviceInfo);
  }
}
