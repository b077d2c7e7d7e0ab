/*
 * Returns an available port, given a starting port number.
 */
namespace GalraNo.Api.Nexus.Common.Helpers
{
  public interface IPortFinderHelper
  {
    int GetAvailablePort(int startingPort);
  }
}
