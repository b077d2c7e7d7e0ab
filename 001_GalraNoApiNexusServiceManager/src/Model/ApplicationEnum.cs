/*
 * Numbers applications explicitly; Rosetta is 1, so the default value 0 has no named member.
 */
using GalraNo.Api.Nexus.ServiceManager.Views.Model;
namespace GalraNo.Api.Nexus.ServiceManager.Model
{
    public enum ApplicationEnum
    {
        Rosetta = 1
    }   
}
