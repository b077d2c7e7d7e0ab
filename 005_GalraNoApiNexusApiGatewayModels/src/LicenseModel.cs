/*
 * License data contract whose three string members are serialized by Newtonsoft under camelCase
 * JSON names and are marked as data members for DataContract serializers.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace GalraNo.Api.Nexus.ApiGateway.Models
{
  [DataContract()]
  public class LicenseModel
  {
    [DataMember()]
    [JsonProperty("key")]
    public string? Key { get; set; }

    [DataMember()]
    [JsonProperty("clientName")]
    public string? ClientName { get; set; }

    [DataMember()]
    [JsonProperty("productId")]
    public string? ProductId { get; set; }

    public ExtensionDataObject? ExtensionData { get; set; }
  }
}
