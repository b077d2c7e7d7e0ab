/*
 * Locates Windows services and details about them. It looks up service controllers, matches a
 * gateway service by a name pattern built from the licensed server and database or from a site ID,
 * finds the folder of a service's executable through the registry, and works out a company name
 * from the entry assembly. GetServiceInformation lists services through ServiceController
 * directly, while LoadServices and GetServiceController go through the injected provider.
 * WaitForUpdateServicesToUninstall builds on GetServiceInformation, and GetServiceDirectory builds
 * on the registry lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.Installation.Services;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Common.Providers;
using GalraNo.Api.Nexus.Common.Providers.FileSystem;
using GalraNo.Api.Nexus.Common.Validation;

namespace GalraNo.Api.Nexus.Common.Helpers
{
  public class ServiceInformationHelper : IServiceInformationHelper
  {
    private readonly ILogger _logger;
    private readonly IAssemblyHelper _assemblyHelper;
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly IServiceControllerProvider _serviceControllerProvider;

    public ServiceInformationHelper(ILogger logger, IAssemblyHelper assemblyHelper, IFileSystemProvider fileSystemProvider, IServiceControllerProvider serviceControllerProvider)
    {
      _logger = logger;
      _assemblyHelper = assemblyHelper;
      _fileSystemProvider = fileSystemProvider;
      _serviceControllerProvider = serviceControllerProvider;
    }
    public ServiceController GetServiceController(string serviceName)
    {
      var services = _serviceControllerProvider.GetServices();
      // Exact, case-sensitive name match; null when no service has that name.
      return services.FirstOrDefault(a => a.ServiceName == serviceName);
    }

    public void WaitForUpdateServicesToUninstall(List<IGalraNoService> galraNoServices, string licensedServerNameEscaped, string database, string siteId)
    {
      // Picks the one service whose runtime type is exactly UpdateService; SingleOrDefault throws
      // InvalidOperationException if the list holds two. With none, the method returns at once.
      IGalraNoService updateService = galraNoServices.SingleOrDefault(x => typeof(UpdateService) == x.GetType());
      if (updateService != null)
      {
        ServiceInfo serviceInfo = GetServiceInformation(
          updateService.GatewayProductName,
          licensedServerNameEscaped,
          database,
          siteId);
        // Polls back to back with no pause or limit, and returns only once no installed service
        // name matches the update service's pattern.
        while (serviceInfo != null)
        {
          serviceInfo = GetServiceInformation(
            updateService.GatewayProductName,
            licensedServerNameEscaped,
            database,
            siteId);
        }
      }
    }

    public List<ServiceInfo> LoadServices()
    {
      return _serviceControllerProvider.GetServiceInfo();
    }

    public string GetCompanyName()
    {
      var assembly = _assemblyHelper.GetEntryAssembly();
      if (assembly == null)
      {
        throw new Exception("Could not determine entry assembly of service");
      }
      var companyAttribute = _assemblyHelper.GetCustomAttributes<AssemblyCompanyAttribute>(assembly);

      // Three sources are tried in order, each only if the previous one gave null or whitespace:
      // the AssemblyCompany attribute, the file system provider's company name for the assembly's
      // file, and then the namespace's first segment.
      var result = companyAttribute?.Company;
      if (String.IsNullOrWhiteSpace(result))
      {
        result = _fileSystemProvider.GetCompanyNameFromFileVersion(assembly.Location);
      }
      if (!String.IsNullOrWhiteSpace(result))
      {
        return result;
      }

      var nameSpace = _assemblyHelper.GetNameSpaceFromEntryAssembly(assembly) ?? string.Empty;
      int index = nameSpace.IndexOf(".", StringComparison.OrdinalIgnoreCase);
      // Keeps the text before the first dot, so a namespace of Foo.Bar.Svc gives Foo. With no dot
      // the whole namespace, possibly empty, is returned.
      result = index != -1 ? nameSpace.Substring(0, index) : nameSpace;
      return result;
    }

    /// <summary>
    /// This returns all services on the server
    /// </summary>
    /// <returns>ServiceInfo List of services on the server</returns>
    public List<ServiceInfo> GetServices()
    {
      // Queries ServiceController directly, not the injected provider, reading each service's
      // name, status text and display name at call time.
      return ServiceController.GetServices().Select(a => new ServiceInfo
      {
        Name = a.ServiceName,
        Status = a.Status.ToString(),
        DisplayName = a.DisplayName
      }).ToList();
    }

    /// <summary>
    /// Get a list of all services, andsearch for the service containing the licensed server name and database
    /// </summary>
    /// <param name="gatewayName"></param>
    /// <param name="licensedServerNameEscaped"></param>
    /// <param name="database"></param>
    /// <param name="siteId"></param>
    /// <returns>The ServiceInfo that matches on my network to the licensed server name and database</returns>
    public ServiceInfo GetServiceInformation(string gatewayName, string licensedServerNameEscaped, string database, string siteId)
    {
      Check.Argument.IsNotNullOrWhiteSpace(gatewayName, nameof(gatewayName));
      Check.Argument.IsNotNullOrWhiteSpace(licensedServerNameEscaped, nameof(licensedServerNameEscaped));
      Check.Argument.IsNotNullOrWhiteSpace(database, nameof(database));
      Check.Argument.IsNotNullOrWhiteSpace(gatewayName, nameof(siteId));

      var services = GetServices();
      // The pattern is the server, any one character, the database, a space, the gateway name, a
      // space, and a version of digits and dots, matched case-insensitively anywhere in the name:
      // SRV01, Main and Gateway match "SRV01.Main Gateway 2.1.0". Only the server name arrives
      // escaped; database and gatewayName are inserted into the regex unchanged.
      var serviceInfo = services.FirstOrDefault(a => Regex.IsMatch(a.Name, @"\b" + licensedServerNameEscaped + @"." + database + @"\b \b" + gatewayName + @"\b [\d.]+", RegexOptions.IgnoreCase));

      //if we dont find it look for the siteId as some installations were installed with the siteId instead of licensed server name originally
      if (serviceInfo == null && !string.IsNullOrWhiteSpace(siteId))
      {
        // The fallback pattern is the site ID, a space, the gateway name, a space and a version,
        // as in "Site42 Gateway 3.0".
        serviceInfo = services.FirstOrDefault(a => Regex.IsMatch(a.Name, @"\b" + siteId + @"\b \b" + gatewayName + @"\b [\d.]+", RegexOptions.IgnoreCase));
      }

      return serviceInfo;
    }
    public string GetServiceDirectory(ServiceInfo serviceInfo)
    {
      Check.Argument.IsNotNull(serviceInfo, nameof(serviceInfo));

      string result = string.Empty;
      // A blank ImagePath leaves the result empty; otherwise the executable's parent folder is
      // returned, so D:\Apps\Gw\gw.exe gives D:\Apps\Gw.
      var fileName = DetermineExecutableLocationOfService(serviceInfo.Name);
      if (!String.IsNullOrWhiteSpace(fileName))
      {
        result = System.IO.Directory.GetParent(fileName).ToString();
      }
      return result;
    }
    /// <summary>
    /// Reads the service's ImagePath registry value, which holds its start command line, and cuts
    /// it down to the executable path. A missing value gives the empty-string default.
    /// </summary>
    private string DetermineExecutableLocationOfService(string serviceName)
    {
      var fileName = (string)Microsoft.Win32.Registry.GetValue(
        @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\" + serviceName,
        @"ImagePath", string.Empty);
      if (!String.IsNullOrWhiteSpace(fileName))
      {
        // A quoted path is taken whole; otherwise the text before the first space is kept. Either
        // way arguments are dropped: "C:\Svc\a.exe -run" gives "C:\Svc\a.exe". A missing key
        // yields null.
        fileName = fileName.StartsWith("\"") ? fileName.Split('"')[1] : fileName.Split(' ')[0].Trim('\"');
      }
      return fileName;
    }
  }
}
