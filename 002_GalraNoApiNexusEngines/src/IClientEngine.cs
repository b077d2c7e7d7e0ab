using GalraNo.Api.Nexus.ApiGateway.Models;

namespace GalraNo.Api.Nexus.Engines;

/// <summary>
/// Client contract. Implementations are disposable, so callers should release them, for example
/// with a using block.
/// </summary>
public interface IClientEngine : IDisposable
{
    ///<summary>
    ///Adds a Client
    ///</summary>
    /// <returns>
    /// A ClientModel object representing the newly created client.
    /// </returns>
    public ClientModel CreateClient(LicenseModel license, int gcn);
    
    /// <summary>
    /// Gets a list of clients associated with a specific Global Customer Number (GCN).
    /// </summary>
    /// <param name="gcn">The Global Customer Number to retrieve clients for.</param>
    /// <returns>A list of <see cref="ClientModel"/> objects representing the clients associated with the specified GCN.</returns>
    public List<ClientModel> GetClientWithGcn(int gcn);
}
