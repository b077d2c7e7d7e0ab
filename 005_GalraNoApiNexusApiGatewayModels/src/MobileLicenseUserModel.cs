/*
 * Subset of a mobile user's state: enabled flag, licensing flag, site and email.
 */
using System;

namespace GalraNo.Api.Nexus.ApiGateway.Models
{
  public class MobileLicenseUserModel
  {
    public bool Enabled { get; set; }
    public bool? NgLicensed { get; set; }
    public Guid? SiteId { get; set; }
    public string? NgEmail { get; set; }
  }
}
