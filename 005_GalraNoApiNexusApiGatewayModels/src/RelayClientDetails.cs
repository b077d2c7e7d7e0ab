/*
 * Reports a relay client's connection state, relay host and port, downstream URI, application name
 * and version, and the client, server and database it serves.
 */
using System;

namespace GalraNo.Api.Nexus.ApiGateway.Models
{
  public class RelayClientDetails
  {
    public bool IsConnected { get; set; }
    public int RelayPort { get; set; }
    public string? RelayHost { get; set; }
    public Guid RelayClientId { get; set; }
    public string? DownstreamUri { get; set; }
    public string? ApplicationVersion { get; set; }
    public string? ApplicationName { get; set; }
    public string? Description { get; set; }
    public bool Enabled { get; set; }
    public string? DatabaseName { get; set; }
    public string? ServerName { get; set; }
    public Guid ClientId { get; set; }
  }
}
