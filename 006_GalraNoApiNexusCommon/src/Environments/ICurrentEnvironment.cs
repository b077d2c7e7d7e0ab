/*
 * Resolves which IEnvironment is currently in effect.
 */
namespace GalraNo.Api.Nexus.Common.Environments
{
    public interface ICurrentEnvironment
    {
        IEnvironment GetCurrentEnvironment();
    }
}
