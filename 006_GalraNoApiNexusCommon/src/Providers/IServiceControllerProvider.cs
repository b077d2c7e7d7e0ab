/*
 * Wraps a Windows service controller: read its name and status, start, stop and wait for a status,
 * and list services either as raw ServiceController objects or as ServiceInfo models.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Providers
{
    public interface IServiceControllerProvider : IDisposable
    {
        string ServiceName { get; }
        ServiceControllerStatus Status { get; }
        void Start();
        void Stop();
        void WaitForStatus(ServiceControllerStatus desiredStatus);
        ServiceController[] GetServices();
        ServiceController GetService(string serviceName);
        List<ServiceInfo> GetServiceInfo();
    }
}
