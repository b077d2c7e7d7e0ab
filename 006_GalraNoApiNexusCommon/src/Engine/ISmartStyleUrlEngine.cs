/*
 * Reads and stores the smart style URL as a string.
 */
namespace GalraNo.Api.Nexus.Common.Engine
{
    public interface ISmartStyleUrlEngine
    {
        string GetSmartStyleUrl();
        void SetSmartStyleUrl(string smartStyleUrl);
    }
}
