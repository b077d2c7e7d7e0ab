using GalraNo.Api.Common.Encryption;
using GalraNo.Api.Nexus.ApiGateway.Models;
using Newtonsoft.Json;

namespace GalraNo.Api.Nexus.Engines.Contracts;

/// <summary>
/// Decrypts a licence key into its JSON license model. A key that does not decrypt to a license
/// naming its client is refused with an <see cref="ArgumentException"/>.
/// </summary>
public class LicenseEngine : ILicenseEngine
{
    private readonly IEncryptionProvider _encryptionProvider;

    public LicenseEngine(IEncryptionProvider encryptionProvider)
    {
        _encryptionProvider = encryptionProvider;
    }

    public LicenseModel Decrypt(string encryptedValue)
    {
        LicenseModel license;
        try
        {
            license = JsonConvert.DeserializeObject<LicenseModel>(_encryptionProvider.DecryptLicenseKey(encryptedValue));
        }
        catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is JsonException)
        {
            throw new ArgumentException("The license key is invalid.", nameof(encryptedValue), ex);
        }

        if (string.IsNullOrWhiteSpace(license?.ClientName))
            throw new ArgumentException("The license key is invalid.", nameof(encryptedValue));

        return license;
    }
}
