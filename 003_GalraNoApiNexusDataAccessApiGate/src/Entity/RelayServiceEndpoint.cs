/*
 * Serializable record of a site's relay connection: host, port, relay client, connection time and
 * application details. DataContract, with DataMember on each property, means serializers that
 * honour these attributes include all eight.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

[DataContract]
public class RelayServiceEndpoint
{
    [DataMember]
    public Guid SiteId { get; set; }

    [DataMember]
    public string RelayHost { get; set; }

    [DataMember]
    public int RelayPort { get; set; }

    [DataMember]
    public DateTime Connected { get; set; }

    [DataMember]
    public string ApplicationVersion { get; set; }

    [DataMember]
    public string DownstreamUri { get; set; }

    [DataMember]
    public string ApplicationName { get; set; }

    [DataMember]
    public Guid RelayClientId { get; set; }
}
