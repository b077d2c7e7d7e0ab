namespace GalraNo.Api.Nexus.ServiceManager.Model
{
    /// <summary>
    /// One licence limit of a product (a license_detail row).
    /// </summary>
    public class LicenseDetail
    {
        public string ProductId { get; set; }
        public string LimitId { get; set; }
        public string LimitValue { get; set; }
    }
}
