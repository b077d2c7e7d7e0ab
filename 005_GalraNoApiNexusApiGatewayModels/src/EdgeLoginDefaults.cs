/*
 * Holds a user's default enterprise, practice, location, provider and time zone, and meets
 * IApiError through ErrorMessage.
 */
using System;

namespace GalraNo.Api.Nexus.ApiGateway.Models
{
  public class EdgeLoginDefaults : IApiError
  {
    public int Id { get; set; }
    public string? EnterpriseId { get; set; }
    public string? PracticeId { get; set; }
    public Guid LocationId { get; set; }
    public Guid ProviderId { get; set; }
    public string? TimeZone { get; set; }
    public string? ErrorMessage { get; set; }
  }
}
