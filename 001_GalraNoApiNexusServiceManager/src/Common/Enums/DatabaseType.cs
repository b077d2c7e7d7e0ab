/*
 * Three database kinds numbered 0 to 2; DisplayDatabases takes one of them.
 */
namespace GalraNo.Api.Nexus.ServiceManager.Common.Enums
{
    public enum DatabaseType
    {
       Ehr = 0,
       Audit = 1,
       Storage = 2
    }
}
