/*
 * Enum naming SHA hash variants, from SHA-1 through SHA-512.
 */
namespace GalraNo.Api.Common.Encryption
{
    public enum SHATypes
    {
        SHA1,
        SHA256,
        SHA384,
        SHA512
    }
}
