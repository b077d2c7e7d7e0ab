/*
 * Lets any implementing model carry an optional error message string.
 */
namespace GalraNo.Api.Nexus.ApiGateway.Models
{
  public interface IApiError
  {
    public string? ErrorMessage { get; set; }
  }
}
