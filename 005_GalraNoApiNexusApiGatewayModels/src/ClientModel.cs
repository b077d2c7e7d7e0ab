/*
 * Carries a client's Guid identifier, optional company name and number, and an enabled flag.
 */
using System;

namespace GalraNo.Api.Nexus.ApiGateway.Models
{
    public class ClientModel
    {
        public Guid ClientId { get; set; }
        public string? CompanyName { get; set; }
        public string? CompanyNumber { get; set; }
        public bool Enabled { get; set; }
    }
}
