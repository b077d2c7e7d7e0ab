namespace GalraNo.Api.Nexus.ServiceManager.Model
{
    /// <summary>
    /// The parts of an OID, joined with dots by OidBuilderEngine in the order declared here.
    /// </summary>
    public class Oid
    {
        public string Root { get; set; }
        public int Version { get; set; }
        public string VendorId { get; set; }
        public EnvironmentEnum Environment { get; set; }
        public string SiteId { get; set; }
        public string ModelId { get; set; }
        public int ExternalSystemId { get; set; }
        public RoleEnum Role { get; set; }
        public ActorEnum Actor { get; set; }
        public string PracticeId { get; set; }
    }
}
