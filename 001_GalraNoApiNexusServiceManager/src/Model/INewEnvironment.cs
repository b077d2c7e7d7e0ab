/*
 * Two settable flags, one for adding a new environment and one for configuring patient API access.
 */
namespace GalraNo.Api.Nexus.ServiceManager.Model
{
    public interface INewEnvironment
    {
        bool AddNewEnvironment { get; set; }
        bool ConfigurePatientApiAccess { get; set; }
    }
}
