using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.Common.Installation;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Common.MessageBox;
using GalraNo.Api.Nexus.ServiceManager.Common.ReleaseModes;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Core.Cryptography;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Amazon.S3;
using Amazon.S3.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    /// <summary>
    /// Looks in S3 for a newer tagged build of this manager. When one is found, it downloads the
    /// build to a fresh temp folder, starts it from there and shuts down the running application.
    /// </summary>
    public class SelfUpdateEngine : ISelfUpdateEngine
    {
        /// <summary>
        /// Internal instance of an embedded resource reader
        /// </summary>
        private readonly IEmbeddedResourceReader _embeddedResourceReader;

        /// <summary>
        /// The logger we are going to use
        /// </summary>
        private readonly ILogger _logger;
        
        /// <summary>
        /// the XML parser that will be used
        /// </summary>
        private readonly IXmlParser _xmlParser;

        /// <summary>
        /// The type of release we are using
        /// </summary>
        private readonly IRelease _release;

        /// <summary>
        /// The download progress reporter
        /// </summary>
        private readonly IProgress<ProgressReporting> _progress;

        /// <summary>
        /// Our install info provider
        /// </summary>
        private readonly IInstallInfoProvider _installHelper;

        /// <summary>
        /// The install downloader helper to be used
        /// </summary>
        private readonly InstallDownloader _installDownloader;

        /// <summary>
        /// Constructor for our installation engine
        /// </summary>
        /// <param name="installHelper">The important information for our installer</param>
        /// <param name="embeddedResourceReader">The embedded resource reader</param>
        /// <param name="xmlParser">The xml parser</param>
        /// <param name="logger">The logger</param>
        /// <param name="release">The release type</param>
        /// <param name="progress">The progress reporter</param>
        /// <param name="installDownloader">The install downloader used</param>
        public SelfUpdateEngine(IInstallInfoProvider installHelper, IEmbeddedResourceReader embeddedResourceReader,
            IXmlParser xmlParser, ILogger logger,
            IRelease release, IProgress<ProgressReporting> progress, InstallDownloader installDownloader)
        {
            _embeddedResourceReader = embeddedResourceReader;
            _xmlParser = xmlParser;
            _logger = logger;
            _release = release;
            _progress = progress;
            _installHelper = installHelper;
            _installDownloader = installDownloader;
        }

        /// <summary>
        /// Checks for updates silently and just installs the update.
        /// </summary>
        /// <returns></returns>
        public bool CheckForUpdatesSilently()
        {
            // Every failure is logged and reported as "no update", so a silent check never throws.
            // This includes an unreadable credentials resource.
            try
            {
                return UpdateHelper();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Checks for updates using a message and sends the update request off
        /// </summary>
        /// <param name="showMessage">Whether or not to show the message to the end user.</param>
        public void CheckForUpdates(bool showMessage)
        {
            // Unlike CheckForUpdatesSilently, exceptions from UpdateHelper reach the caller here.
            var succeeded = UpdateHelper();
            if (succeeded)
            {
                if (showMessage)
                {
                    InstallerMessageBox.ShowMessage(
                        "Good news! There's a newer version of the GalraNo API Suite Manager available today, please wait momentarily while we install this update for you.",
                        "GalraNo Ambulatory API Suite Installer - Update Available",
                        System.Windows.Forms.MessageBoxButtons.OK, false, null);
                }
                // The update runs whether or not the message was shown. showMessage only controls
                // the notice, and the notice offers no way to decline.
                SelfUpdate();
            }
        }

        /// <summary>
        /// Checks for an update, downloads the update and calls async method to install the update
        /// </summary>
        /// <returns></returns>
        public void SelfUpdate()
        {
            //create a new temporary installation directory
            var tempInstallDir = Path.Combine(Path.GetTempPath(), _installHelper.ApplicationName(),
                $"{_installHelper.ApplicationName()}-{Guid.NewGuid()}");
            // The Guid in the folder name gives each update run its own directory, so an earlier
            // download is never overwritten.
            if (!Directory.Exists(tempInstallDir))
            {
                Directory.CreateDirectory(tempInstallDir);
            }

            //download from s3 and then append installer.zip to the end of the install directory
            var installFilePath = Path.Combine(tempInstallDir, _installHelper.ExecutableName() + ".zip");
            using (var client = new HttpClientDownloader(
                _release.DownloadUrl,
                installFilePath, _progress, _installDownloader))
            {
                using (var cts = new CancellationTokenSource())
                {
                    // Wait blocks this thread until the download finishes, because the process
                    // started below needs the files in place. The token is never cancelled.
                    client.StartDownload(tempInstallDir, ServiceType.ServiceManager, cts.Token, 0).Wait();
                }
            }

            //create a new process with the GalraNo.Api.Nexus.ServiceManager
            var newProcess = new Process();

            //get the parent of the install directory (%temp%)
            var prevDirInfo = new DirectoryInfo(tempInstallDir).Parent;

            // For the path built above, the parent is the ApplicationName folder under the temp
            // path. It is passed to the new process as its only argument.
            if (prevDirInfo != null)
            {
                //get the full name of the parent so our executable knows where it came from
                var parentDirectory = prevDirInfo.FullName;
                //setup start info
                var startInfo = new ProcessStartInfo()
                {
                    //setup the arguments for our self update so the updater knows where it came from
                    Arguments = "\"" + parentDirectory + "\"",
                    //get the file path of our new executable which should be random and in the temp directory still
                    FileName = "\"" + Path.Combine(tempInstallDir, AppDomain.CurrentDomain.FriendlyName) + "\"",
                    //set working directory to the temp directory
                    WorkingDirectory = tempInstallDir
                };
                // Both paths are quoted so that spaces in the temp path do not split them into
                // several arguments.
                newProcess.StartInfo = startInfo;
            }

            //start the process
            newProcess.Start();
            //shutdown the existing one
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Shutdown must run on the UI thread, and Invoke marshals it there. It comes after
                // Start so the new copy is already launched when this one exits.
                Application.Current.Shutdown();
            });
        }

        /// <summary>
        /// Gets current information about the <see cref="_release"/> object, compares versions and returns
        /// true if there's a new version to install.
        /// </summary>
        /// <returns></returns>
        private bool UpdateHelper()
        {
            // The S3 credentials are stored encrypted in an embedded resource. Empty or whitespace
            // content stops the check with an exception.
            var xmlStream = _embeddedResourceReader.ReadResource("GalraNo.Api.Nexus.ServiceManager.Common.Resources.AwsCredentials.xml");
            if (string.IsNullOrWhiteSpace(xmlStream))
            {
                throw new Exception("Could not read embedded resource AwsCredentials.xml");
            }

            var encryptedAccessKey = _xmlParser.GetXmlElementByIdFromXml(xmlStream, "accessKey");
            var encryptedSecretKey = _xmlParser.GetXmlElementByIdFromXml(xmlStream, "secretKey");

            // Both values are decrypted with the same key constant before the client is created.
            var accessKey = NGAES.Decrypt(encryptedAccessKey, NGEncrypt.sNG_PASSWORD_KEY);
            var secretKey = NGAES.Decrypt(encryptedSecretKey, NGEncrypt.sNG_PASSWORD_KEY);

            using (var client = new AmazonS3Client(accessKey, secretKey, Amazon.RegionEndpoint.USEast1))
            {
                // S3 lists only keys that sort after Marker, and returns at most 1000 keys per
                // call. Keys sorting before this name are never seen.
                var request = new ListObjectsRequest
                {
                    BucketName = "galrano-api-downloads",
                    Marker = "GalraNo.Api.Nexus.ServiceManager"
                };

                try
                {
                    // The first listed key that contains _release.Key counts as a match. The tag
                    // request below still uses _release.Key itself, not the matched key.
                    var latestVersion = client
                        .ListObjects(request)
                        .S3Objects.FirstOrDefault(x => x.Key.Contains(_release.Key));

                    var verRequest = new GetObjectTaggingRequest();
                    if (latestVersion != null)
                    {
                        verRequest.BucketName = "galrano-api-downloads";
                        verRequest.Key = _release.Key;

                        // The tag name is matched case-insensitively, so both "Version" and
                        // "version" are found.
                        var tag = client
                            .GetObjectTagging(verRequest).Tagging.FirstOrDefault(x => x.Key.ToLower() == "version");

                        if (tag != null)
                        {
                            // The current version comes from the file named by the app domain's
                            // friendly name. Both versions must parse, or the check returns false.
                            var currentVersionParsed = Version.TryParse(FileVersionInfo.GetVersionInfo(AppDomain.CurrentDomain.FriendlyName).FileVersion, out var currentVersion);
                            if (Version.TryParse(tag.Value, out var latestVersionFromS3) && currentVersionParsed)
                            {
                                // Only a strictly newer S3 version triggers an update. For
                                // example, 2.1.0 against 2.1.0 returns false.
                                if (latestVersionFromS3 > currentVersion)
                                {
                                    _logger.Info($"A newer version of the installer was detected, prompting user to download. Current version {currentVersion}, new version {latestVersionFromS3}");
                                    return true;
                                }

                                _logger.Info("User is on the latest version of the GalraNo Ambulatory API Installer.");
                                return false;
                            }

                            _logger.Error("Was not able to parse the installer/s3object version into a valid version number. Please check the version number of the installer and/or the s3 object.");
                            return false;
                        }

                        _logger.Error("Could not read the version tag of the installer object. Please ensure the version tag is set on the s3 object.");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // S3 errors are logged and fall through to the generic error below, which
                    // returns false. That path is also reached when no listed key matched.
                    _logger.Error(ex);
                }
            }

            _logger.Error("Could not obtain information about installer from GalraNo.Api.Nexus.Installer / GalraNo.Api.Nexus.Installer.zip");
            return false;
        }
    }
}
