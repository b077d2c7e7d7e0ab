/*
 * Downloads a package over HTTP to a file, then opens that file as a zip archive and extracts it
 * into a directory. StartDownload drives the sequence: it requests the URL and streams the body to
 * disk through DownloadFileFromHttpResponseMessage and ProcessContentStream. Only after that file
 * is closed does it reopen it for extraction. Byte-level progress goes to the ProgressChanged
 * event, while stage messages and the caller's progress value go to the injected IProgress
 * handler. Dispose releases the HttpClient created by the latest StartDownload.
 */
using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.Common.Extensions;
using GalraNo.Api.Nexus.Common.Models;
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.Common.Installation
{
	public class InstallDownloader : IDisposable
	{
		private readonly IProgress<ProgressReporting> _progressHandler;
		/// <summary>
		/// The percentage argument is null when the server sent no Content-Length.
		/// </summary>
		public delegate void ProgressChangedHandler(long? totalFileSize, long totalBytesDownloaded, double? progressPercentage);
		public event ProgressChangedHandler ProgressChanged;

		private HttpClient _httpClient;

		public InstallDownloader(IProgress<ProgressReporting> progressHandler)
		{
			_progressHandler = progressHandler;
		}

		public void Dispose()
		{
			_httpClient?.Dispose();
		}

		public async Task StartDownload(string destinationFilePath, string downloadUrl, string directoryPath, ServiceType serviceType, CancellationToken cancellationToken, int progress)
		{
			// A one-day timeout replaces HttpClient's default of 100 seconds, which a long package
			// download could exceed.
			_httpClient = new HttpClient { Timeout = TimeSpan.FromDays(1) };

			// ResponseHeadersRead returns as soon as the headers arrive, so the body is streamed
			// to disk instead of being buffered in memory.
			using (var response = await _httpClient.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead))
			{
				await DownloadFileFromHttpResponseMessage(destinationFilePath, response, cancellationToken);

				// The download file stream is disposed by this point, so the file can be reopened;
				// FileMode.Open throws if the file is missing.
				using (var fileStreamIn = File.Open(destinationFilePath, FileMode.Open))
				{
					using (var zipArchive = new ZipArchive(fileStreamIn))
					{
						_progressHandler?.Report(new ProgressReporting(progress, "Extracting Package", serviceType));
						zipArchive.ExtractToDirectory(directoryPath, true, serviceType, _progressHandler, progress);
					}
				}
			}
		}	

		private async Task DownloadFileFromHttpResponseMessage(string destinationFilePath, HttpResponseMessage response, CancellationToken cancellationToken)
		{
			// A non-success status raises a plain Exception naming the URL and the status code,
			// before any file is created.
			if (!response.IsSuccessStatusCode)
			{
				throw new Exception($"Could not download from {response.RequestMessage.RequestUri}. Response code was {response.StatusCode}");
			}

			// This is null when the response has no Content-Length header, and progress events
			// then carry no percentage.
			var totalBytes = response.Content.Headers.ContentLength;

			using (var contentStream = await response.Content.ReadAsStreamAsync())
			{
				await ProcessContentStream(destinationFilePath, totalBytes, contentStream, cancellationToken);
			}
		}

		private async Task ProcessContentStream(string destinationFilePath, long? totalDownloadSize, Stream contentStream, CancellationToken cancellationToken)
		{
			var totalBytesRead = 0L;
			var totalReads = 0L;
			var buffer = new byte[8192];
			var isMoreToRead = true;

			// FileMode.Create truncates an existing file, and the final true opens the stream for
			// asynchronous I/O.
			using (var fileStream = new FileStream(destinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
			{
				do
				{
					// Cancellation is checked once before each read, so a stop takes effect
					// between chunks of at most 8192 bytes.
					if (cancellationToken.IsCancellationRequested)
					{
						cancellationToken.ThrowIfCancellationRequested();
					}

					var bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length);
					// A zero-byte read marks the end of the stream. One final report is sent, and
					// continue jumps to the loop condition, which is now false.
					if (bytesRead == 0)
					{
						isMoreToRead = false;
						TriggerProgressChanged(totalDownloadSize, totalBytesRead);
						continue;
					}

					await fileStream.WriteAsync(buffer, 0, bytesRead);

					totalBytesRead += bytesRead;
					totalReads += 1;

					// This reports on every 500th read. At up to 8192 bytes per read, that is at
					// most 4,096,000 bytes between events, and fewer when reads return partial
					// buffers.
					if (totalReads % 500 == 0)
					{
						TriggerProgressChanged(totalDownloadSize, totalBytesRead);
					}
				}
				while (isMoreToRead);
			}
		}

		private void TriggerProgressChanged(long? totalDownloadSize, long totalBytesRead)
		{
			// With no subscribers, the percentage is not computed at all.
			if (ProgressChanged == null)
			{
				return;
			}

			double? progressPercentage = null;
			if (totalDownloadSize.HasValue)
			{
				// Example: 1,048,576 of 4,194,304 bytes gives 25. Results are rounded to two
				// decimals.
				progressPercentage = Math.Round((double)totalBytesRead / totalDownloadSize.Value * 100, 2);
			}

			ProgressChanged(totalDownloadSize, totalBytesRead, progressPercentage);
		}
	}
}
