/*
 * Two actor kinds numbered from 1, so the default value 0 names no member.
 */
namespace GalraNo.Api.Nexus.ServiceManager.Model
{
    public enum ActorEnum
    {
        IdentitySource = 1,
        DocumentSource = 2
    }
}
