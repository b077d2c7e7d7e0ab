/*
 * Two role kinds numbered from 1, so the default value 0 is unnamed.
 */
namespace GalraNo.Api.Nexus.ServiceManager.Model
{
    public enum RoleEnum
    {
        Application = 1,
        Actor = 2
    }
}
