/*
 * Adapts a Windows ServiceController to IServiceControllerProvider, forwarding name, status,
 * start, stop and waiting to the wrapped controller. GetServiceInfo flattens each installed
 * service into a ServiceInfo holding its name, display name and status text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Providers
{
    /// <summary>
    /// Owns the wrapped ServiceController, and Dispose disposes it. GetServices and GetServiceInfo
    /// ignore it and query every service on the machine; GetService opens a new controller by name.
    /// </summary>
    public class ServiceControllerProvider : IServiceControllerProvider, IDisposable
    {
        private readonly ServiceController _serviceController;

        public ServiceControllerProvider(ServiceController serviceController)
        {
            if (serviceController == null)
            {
                throw new ArgumentNullException("Argument serviceController cannot be null");
            }

            _serviceController = serviceController;
        }

        public string ServiceName
        {
            get { return _serviceController.ServiceName; }
        }

        public ServiceControllerStatus Status
        {
            // ServiceController caches the status it reports until Refresh is called, and this
            // class does not call Refresh.
            get { return _serviceController.Status; }
        }


        public void Start()
        {
            _serviceController.Start();
        }

        public void Stop()
        {
            _serviceController.Stop();
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            // This overload has no timeout and blocks until the service reaches the desired
            // status.
            _serviceController.WaitForStatus(desiredStatus);
        }
        public void Dispose()
        {
            _serviceController.Dispose();
        }

        public ServiceController[] GetServices()
        {
            return ServiceController.GetServices();
        }

        public ServiceController GetService(string serviceName)
        {
            // The caller owns the returned controller and must dispose it.
            return new ServiceController(serviceName);
        }

        public List<ServiceInfo> GetServiceInfo()
        {
            // The status text is the enum member name, for example Running or Stopped.
            return ServiceController.GetServices().Select(a => new ServiceInfo { Name = a.ServiceName, Status = a.Status.ToString(), DisplayName = a.DisplayName }).ToList();
        }
    }
}
