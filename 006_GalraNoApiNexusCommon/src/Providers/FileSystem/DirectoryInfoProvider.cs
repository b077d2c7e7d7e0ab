/*
 * Wraps a DirectoryInfo behind IDirectoryInfoProvider; when the wrapped directory is null, every
 * member returns false or null instead of throwing.
 */
using System.IO;

namespace GalraNo.Api.Nexus.Common.Providers.FileSystem
{
    public class DirectoryInfoProvider : IDirectoryInfoProvider
    {
        private readonly DirectoryInfo _directoryInfo;

        public DirectoryInfoProvider(DirectoryInfo directoryInfo)
        {
            _directoryInfo = directoryInfo;
        }

		public bool Exists => _directoryInfo?.Exists ?? false;

		/// <summary>
		/// Builds a new provider on each call; a root directory has no parent, so this returns
		/// null.
		/// </summary>
		public IDirectoryInfoProvider Parent => _directoryInfo?.Parent != null
			? new DirectoryInfoProvider(_directoryInfo?.Parent)
			: null;

		public string FullName => _directoryInfo?.FullName;

		public string Name => _directoryInfo?.Name;
	}
}
