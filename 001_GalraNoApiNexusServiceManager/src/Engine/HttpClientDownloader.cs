/*
 * Ties one download URL and destination file to an InstallDownloader and raises that downloader's
 * progress events as its own. The constructor subscribes to the downloader and Dispose
 * unsubscribes, so the instance stays attached to the downloader's event until it is disposed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.Common.Installation;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    /// <summary>
    /// Downloads one package to filePath and extracts it, through 006's InstallDownloader, whose
    /// progress it passes on.
    /// </summary>
    public sealed class HttpClientDownloader : IDisposable
    {
        private readonly string _downloadUrl;
        private readonly string _destinationFilePath;
        private readonly InstallDownloader _installDownloader;

        public event InstallDownloader.ProgressChangedHandler ProgressChanged;

        public HttpClientDownloader(string downloadUrl, string destinationFilePath, IProgress<ProgressReporting> progress, InstallDownloader installDownloader)
        {
            _downloadUrl = downloadUrl;
            _destinationFilePath = destinationFilePath;
            _installDownloader = installDownloader;
            // From here until Dispose, every progress report the downloader raises is passed on to
            // this instance's listeners.
            _installDownloader.ProgressChanged += OnProgressChanged;
        }

        /// <summary>
        /// The URL and destination are fixed at construction. The directory, service type,
        /// cancellation token and progress value are passed through on each call, and the
        /// downloader's own task is returned.
        /// </summary>
        public Task StartDownload(string directoryPath, ServiceType serviceType, CancellationToken cancellationToken, int progress)
        {
            return _installDownloader.StartDownload(_destinationFilePath, _downloadUrl, directoryPath, serviceType, cancellationToken, progress);
        }

        private void OnProgressChanged(long? totalFileSize, long totalBytesDownloaded, double? progressPercentage)
        {
            ProgressChanged?.Invoke(totalFileSize, totalBytesDownloaded, progressPercentage);
        }

        public void Dispose()
        {
            _installDownloader.ProgressChanged -= OnProgressChanged;
        }
    }
}
