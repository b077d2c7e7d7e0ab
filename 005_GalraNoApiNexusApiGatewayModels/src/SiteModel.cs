/*
 * Describes a site under a client: its server and database, enabled flag, audit fields, active
 * relay client, environment settings and client email.
 */
using System;

namespace GalraNo.Api.Nexus.ApiGateway.Models
{
  public class SiteModel
  {
    public Guid ClientId { get; set; }
    public Guid SiteId { get; set; }
    public string? ServerName { get; set; }
    public string? DatabaseName { get; set; }
    public bool Enabled { get; set; }
    /// <summary>
    /// CreatedBy and ModifiedBy are non-nullable Guids, so an unset value reads as Guid.Empty,
    /// while the timestamps beside them can be null.
    /// </summary>
    public Guid CreatedBy { get; set; }
    public DateTime? CreateTimestamp { get; set; }
    public Guid ModifiedBy { get; set; }
    public DateTime? ModifyTimestamp { get; set; }
    public string? Description { get; set; }
    public string? ActiveRelayClient { get; set; }
    public string? Environment { get; set; }
    public string? EnvironmentType { get; set; }
    public string? ClientEmail { get; set; }
  }
}
