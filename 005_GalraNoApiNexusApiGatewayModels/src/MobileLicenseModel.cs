/*
 * Describes one mobile license: its key, the license, client and site Guids, server and database
 * names, and activation and expiration times.
 */
using System;

namespace GalraNo.Api.Nexus.ApiGateway.Models
{
  public class MobileLicenseModel
  {
    public string? LicenseKey { get; set; }
    public Guid ClientId { get; set; }
    public string? DatabaseName { get; set; }
    public Guid LicenseId { get; set; }
    public Guid SiteId { get; set; }
    public string? ServerName { get; set; }
    public DateTime ActivationDatetime { get; set; }
    public DateTime ExpirationDatetime { get; set; }
  }
}
