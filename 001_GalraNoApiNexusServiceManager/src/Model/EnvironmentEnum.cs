/*
 * Five environments numbered 1 to 5; the default value 0 names none of them.
 */
namespace GalraNo.Api.Nexus.ServiceManager.Model
{
    public enum EnvironmentEnum
    {
        Internal = 1,
        Test = 2,
        Staging = 3,
        Production = 4,
        Demo = 5
    }
}
