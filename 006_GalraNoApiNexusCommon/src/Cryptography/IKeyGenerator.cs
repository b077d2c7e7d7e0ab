/*
 * Supplies the requested number of key bytes as an array.
 */
namespace GalraNo.Api.Nexus.Common.Cryptography
{
    public interface IKeyGenerator
    {
        byte[] GetBytes(int count);
    }
}
