/*
 * Reports as a single flag whether the machine is connected to the internet.
 */
namespace GalraNo.Api.Nexus.Common.Providers
{
    public interface INetworkListManagerProvider
    {
        bool IsConnectedToInternet { get; }
    }
}
