/*
 * Covers the failure paths of asking the management API for a version and downloading its package.
 * It also covers the site id lookup from the database when the request carries none. Each test
 * gets its own InstallPipeline, with a running API server and a temporary drive, disposed
 * afterwards.
 */
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Common.Utils;
using Xunit;
using ServiceType = GalraNo.Api.Nexus.Common.Enums.ServiceType;

namespace GalraNo.Api.Nexus.Tests.Part006
{
    /// <summary>The version request and the package download, against the management API stand-in (the happy path runs in InstallPipelineTests).</summary>
    public sealed class InstallDownloadTests : IDisposable
    {
        private readonly InstallPipeline _pipeline = new();

        public void Dispose() => _pipeline.Dispose();

        [Fact]
        public async Task NoVersionOfferedFailsTheRunBeforeAnythingIsDownloaded()
        {
            // The site is not activated here, so the API is expected to answer NotFound to the
            // version request.
            using var context = _pipeline.Context();

            var result = await _pipeline.Provider.BeginInstallation(context, new CancellationTokenSource());

            var error = Assert.Single(result.Exceptions);
            Assert.True(result.HasInstallationFailed);
            Assert.Equal(" Cannot find a version of GalraNo.Api.Edge to install.", error.Message);
            Assert.StartsWith("Response code was:NotFound.", error.Details);
            // No service manager call was made and the drive is still empty, so the run stopped
            // before any download.
            Assert.Empty(_pipeline.Scm.Calls);
            Assert.Empty(Directory.GetFileSystemEntries(_pipeline.Drive));
        }

        [Fact]
        public async Task APackageTheHostDoesNotServeIsReported()
        {
            // The URL points at the running server, but at a package the server does not have.
            var response = new ProductVersionResponse { ProductVersion = "1.0.0", PackageDownloadUrl = _pipeline.Api.BaseUrl + "/packages/Unknown/1.0.0/Unknown.1.0.0.zip" };

            var error = await Assert.ThrowsAsync<Exception>(() =>
                _pipeline.InstallManager.ExtractPackagesAndCreateDirectory(response, Path.Combine(_pipeline.Drive, "svc"), ServiceType.Api, CancellationToken.None, 42));

            Assert.StartsWith("Could not download from " + response.PackageDownloadUrl, error.Message);

            var target = Path.Combine(_pipeline.Drive, "Unknown.1.0.0.zip");
            using var client = new WebClient();
            // The download client on its own is expected to throw HttpRequestException and leave
            // no partial file at the target.
            await Assert.ThrowsAsync<HttpRequestException>(() => client.DownloadFile(response.PackageDownloadUrl, target));
            Assert.False(File.Exists(target));
        }

        [Fact]
        public async Task AnEmptySiteIdIsAskedForWithTheSiteIdFromTheDatabase()
        {
            await _pipeline.ActivateSite();

            // The site id is passed as empty. A version is still expected because the id is then
            // taken from the SiteId option that the pipeline stored and ActivateSite activated.
            var response = _pipeline.InstallManager.GetProductVersionToInstall("5.9.1.100", "", "GalraNo.Api.Edge", "key");

            Assert.Equal("1.0.0", response.ProductVersion);
        }
    }
}
