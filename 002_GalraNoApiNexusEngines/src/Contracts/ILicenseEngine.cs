using GalraNo.Api.Nexus.ApiGateway.Models;

namespace GalraNo.Api.Nexus.Engines.Contracts;

/// <summary>
/// Turns an encrypted license key into a license model. The other engines take that model as input
/// when they create clients, sites and licenses.
/// </summary>
public interface ILicenseEngine
{
    /// <summary>
    /// Receives encrypted license key and return decrypted License model.
    /// </summary>
    /// <param name="encryptedValue">The encrypted license key.</param>
    /// <returns>A LicenseModel object representing the decrypted license information.</returns>
    LicenseModel Decrypt(string encryptedValue);
}
