/*
 * Builds an OID string from siteId, gcn and enterpriseId, with an optional practiceId.
 */
namespace GalraNo.Api.Nexus.ServiceManager.Manager
{
    public interface IOidBuilderManager
    {
        string GenerateOid(string siteId, int gcn, string enterpriseId, string practiceId = null);
    }
}
