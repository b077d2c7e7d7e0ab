namespace GalraNo.Api.Nexus.ServiceManager.Common.ReleaseModes
{
    /// <summary>
    /// A release can either be stable or latest (or any other types of release)
    /// </summary>
    public interface IRelease
    {
        /// <summary>
        /// The key identifying the release
        /// </summary>
        string Key { get; }

        /// <summary>
        /// Each release, identified by Key, supplies its own download location.
        /// </summary>
        string DownloadUrl { get; }
    }
}
