/*
 * Directory metadata behind an interface; Parent returns the same abstraction, so callers can walk
 * up the tree.
 */
namespace GalraNo.Api.Nexus.Common.Providers.FileSystem
{
    public interface IDirectoryInfoProvider
    {
        bool Exists { get; }
        IDirectoryInfoProvider Parent { get; }
        string FullName { get; }
        string Name { get; }
    }
}
