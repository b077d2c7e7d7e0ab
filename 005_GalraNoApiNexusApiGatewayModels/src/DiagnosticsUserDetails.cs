/*
 * Combines a mobile user's identity, default login settings and licensing state in one object,
 * with an ErrorMessage slot for reporting a failure, although it does not implement IApiError as
 * EdgeLoginDefaults does.
 */
using System;

namespace GalraNo.Api.Nexus.ApiGateway.Models
{
  public class DiagnosticsUserDetails
  {
    public string? DefaultEnterpriseId { get; set; }
    public Guid? DefaultLocationId { get; set; }
    public string? DefaultPracticeId { get; set; }
    public Guid? DefaultProviderId { get; set; }
    public string? DefaultTimeZone { get; set; }
    public Guid? EmailToken { get; set; }
    public bool Enabled { get; set; }
    public Guid MobileUserId { get; set; }
    public string? Name { get; set; }
    public string? NgEmail { get; set; }
    public DateTime? NgLicensedDatetime { get; set; }
    public int NgUserId { get; set; }
    public Guid? SiteId { get; set; }
    public bool? Verified { get; set; }
    public string? ErrorMessage { get; set; }
  }
}
