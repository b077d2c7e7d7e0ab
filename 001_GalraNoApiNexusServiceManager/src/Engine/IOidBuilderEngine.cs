/*
 * Turns an Oid model into its string form through a single method.
 */
using GalraNo.Api.Nexus.ServiceManager.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    public interface IOidBuilderEngine
    {
        string GenerateOid(Oid oid);
    }
}
