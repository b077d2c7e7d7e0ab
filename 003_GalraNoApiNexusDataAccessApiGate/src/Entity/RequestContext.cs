/*
 * Bundles a mobile user with two enabled flags for its client and site.
 */
namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity
{
    public class RequestContext
    {
        public MobileUser User { get; set; }
        public bool ClientEnabled { get; set; }
        public bool SiteEnabled { get; set; }
    }
}
