/*
 * Declares a synchronous prerequisites check returning a list of PrerequisiteItem results, plus
 * enabling Net.Tcp port sharing.
 */
using System.Collections.Generic;
using GalraNo.Api.Nexus.ServiceManager.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    public interface IPreRequisitesEngine
    {
        List<PrerequisiteItem> RunPrerequisitesCheck();
        void EnableNetTcpPortSharing();
    }
}
