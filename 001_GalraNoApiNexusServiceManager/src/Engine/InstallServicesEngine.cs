/*
 * Drives Windows services through command-line tools and the Service Control Manager.
 * InstallService registers a service, either by running its own executable with install or by
 * calling sc.exe create, and judges success from the captured output before starting the service.
 * EditServiceConfig runs sc.exe config to set the logon account, and RunService sets automatic
 * start and starts a stopped service. DownloadPackage fetches a zip through HttpClientDownloader
 * into a directory. Progress from every step goes to the same IProgress<ProgressReporting>, each
 * report tagged with the caller's progress value and service type.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.Common.Installation;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Common.Validation;
using GalraNo.Api.Nexus.ServiceManager.Common;
using ServiceType = GalraNo.Api.Nexus.Common.Enums.ServiceType;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    public class InstallServicesEngine : IInstallServicesEngine
    {
        private readonly ILogger _logger;
        private readonly IProgress<ProgressReporting> _progress;
        private readonly InstallDownloader _installDownloader;

        public InstallServicesEngine(ILogger logger, IProgress<ProgressReporting> progress, InstallDownloader installDownloader)
        {
            _logger = logger;
            _progress = progress;
            _installDownloader = installDownloader;
        }

        /// <summary>
        /// When isTopShelf is true, servicePath is the executable that is run; otherwise it becomes
        /// the binPath given to sc.exe. The progress value is not computed here and is passed
        /// unchanged into the report.
        /// </summary>
        public void InstallService(string servicePath, string serviceName, string displayName, bool isTopShelf,
            ServiceType serviceType, int progress, string additionalArguments = "")
        {
            try
            {
                Check.Argument.IsNotNullOrWhiteSpace(servicePath, nameof(servicePath));
                Check.Argument.IsNotNullOrWhiteSpace(serviceName, nameof(serviceName));
                Check.Argument.IsNotNullOrWhiteSpace(displayName, nameof(displayName));
                Check.Argument.IsNotNull(serviceType, nameof(serviceType));

                string output;
                string error;
                bool exited;
                using (var process = new Process())
                {
                    // Names are wrapped in quotes so values with spaces stay single tokens. The
                    // sc.exe form creates an auto-start service, and additionalArguments is
                    // appended as-is after one space.
                    var arguments = isTopShelf
                        ? $"install -servicename \"{serviceName}\" -displayname \"{displayName}\""
                        : $"create \"{serviceName}\" binPath= \"{servicePath}\" DisplayName= \"{displayName}\" start= auto";

                    if (!string.IsNullOrWhiteSpace(additionalArguments))
                    {
                        arguments = $"{arguments} {additionalArguments}";
                    }

                    process.StartInfo.Arguments = arguments;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.FileName = isTopShelf ? servicePath : "sc.exe";
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.Start();

                    // Both streams are read while the process runs, so a tool that fills its
                    // redirected pipe does not block. The wait is capped at 300000 ms; a process
                    // still running then is killed, exited is false and the output check below
                    // decides success.
                    var readOutput = process.StandardOutput.ReadToEndAsync();
                    var readError = process.StandardError.ReadToEndAsync();
                    exited = process.WaitForExit(300000); // Maximum of 5 minutes
                    if (!exited)
                        process.Kill();

                    output = readOutput.Result;
                    error = readError.Result;
                }

                if (!string.IsNullOrWhiteSpace(error))
                    _logger.Error("Error on install: " + error);

                _logger.Info("Output on install: " + output);

                // The install fails if stderr has any text, if stdout contains "exception" in any
                // case, or if the process timed out and its output lacks "successfully". A process
                // that exited in time with clean output passes even if it never printed
                // "successfully".
                if ((!string.IsNullOrWhiteSpace(error))
                    || output.ToLower().Contains("exception")
                    || (!exited && !output.ToLower().Contains("successfully")))
                {
                    throw new Exception($"Output:{output}. Error:{error}");
                }
                else
                {

                    // The controller finds the service by serviceName. If the install did not
                    // register that exact name, reading Status throws, and the catch below wraps
                    // the error.
                    using (var sc = new ServiceController(serviceName))
                    {
                        // An already running service is stopped and awaited, so it is restarted
                        // below; a stop that takes longer than three minutes throws a timeout
                        // exception, which the catch below wraps.
                        if (sc.Status == ServiceControllerStatus.Running)
                        {
                            sc.Stop();
                            sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(3));
                        }

                        // Only a Stopped service is started. A service left in any other state,
                        // such as a pending one, is not touched and no progress is reported.
                        if (sc.Status == ServiceControllerStatus.Stopped)
                        {
                            _progress.Report(new ProgressReporting(progress,
                                                                    "Service Has Installed And Is Starting Up",
                                                                    serviceType));
                            sc.Start();
                            sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(3));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure ends here, including the argument checks and the output check
                // above, and is rethrown as a plain Exception whose message embeds the original.
                // Callers therefore cannot catch by the original exception type.
                _logger.Debug($"Error:{ex}. Inner Exception: {ex.InnerException}");
                throw new Exception($"Error Message:{ex}. Inner Exception: {ex.InnerException}");
            }
        }
        /// <summary>
        /// Creates directoryPath if needed, keeping it if it already exists, then downloads the zip
        /// at zipFileUrl into it and reports byte progress.
        /// </summary>
        public async Task DownloadPackage(string directoryPath, string zipFileUrl, ServiceType serviceType, CancellationToken cancellationToken, int progress)
        {
            Check.Argument.IsNotNullOrWhiteSpace(directoryPath, nameof(directoryPath));
            Check.Argument.IsNotNullOrWhiteSpace(zipFileUrl, nameof(zipFileUrl));
            Check.Argument.IsNotNull(serviceType, nameof(serviceType));

            Directory.CreateDirectory(directoryPath);

            _progress.Report(new ProgressReporting(progress, "Downloading Package", serviceType));

            // The file name is the text after the last slash, so a/b/app.zip gives app.zip. With
            // no slash, LastIndexOf returns -1, the offset becomes 0 and the whole URL is the
            // name.
            int fileNameLocation = zipFileUrl.LastIndexOf("/", StringComparison.Ordinal) + 1;
            string zipFileName = zipFileUrl.Substring(fileNameLocation, zipFileUrl.Length - fileNameLocation);
            using (HttpClientDownloader client = new(zipFileUrl, Path.Combine(directoryPath, zipFileName), _progress,
                _installDownloader))
            {
                client.ProgressChanged += (totalFileSize, totalBytesDownloaded, progressPercentage) =>
                {
                    // Byte counts are divided by 1048576 to show MB, so 5242880 bytes reads as
                    // 5.00. totalFileSize may be null, and then the total shows as empty.
                    _progress.Report(new ProgressReporting(progress, $"Downloading package: {progressPercentage}% ({(totalBytesDownloaded / (1024d * 1024d)).ToString("F")} MB / {(totalFileSize / (1024d * 1024d))?.ToString("F")} MB) ", serviceType));
                };
                // The client is disposed only after the download task completes.
                // ConfigureAwait(false) lets the continuation run off the caller's context.
                await client.StartDownload(directoryPath, serviceType, cancellationToken, progress).ConfigureAwait(false);
            }
        }

        public void EditServiceConfig(string serviceName, string domainName, string userName, string password)
        {
            string output;
            string error;
            bool exited;
            using (Process process = new())
            {
                process.StartInfo.FileName = "sc.exe";
                // ArgumentList passes each item as its own argument and quotes it as needed, so
                // obj= and password= stay separate tokens from their values.
                process.StartInfo.ArgumentList.Add("config");
                process.StartInfo.ArgumentList.Add(serviceName);
                process.StartInfo.ArgumentList.Add("obj=");
                process.StartInfo.ArgumentList.Add($"{domainName}\\{userName}");
                process.StartInfo.ArgumentList.Add("password=");
                process.StartInfo.ArgumentList.Add(password);
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.Start();

                var readOutput = process.StandardOutput.ReadToEndAsync();
                var readError = process.StandardError.ReadToEndAsync();
                exited = process.WaitForExit(300000); // Maximum of 5 minutes
                if (!exited)
                    process.Kill();

                output = readOutput.Result;
                error = readError.Result;
            }

            if (!string.IsNullOrWhiteSpace(error))
                _logger.Error("Error on install: " + error);

            _logger.Info("Output on install: " + output);

            // This uses the same rule as InstallService but also treats "failed" in the output as
            // a failure. Unlike InstallService, the exception is thrown without being wrapped.
            if ((!string.IsNullOrWhiteSpace(error))
                || output.ToLower().Contains("exception") || output.ToLower().Contains("failed")
                || (!exited && !output.ToLower().Contains("successfully")))
            {
                throw new Exception($"Output:{output}. Error:{error}");
            }
        }

        public void RunService(string serviceName)
        {
            Check.Argument.IsNotNullOrWhiteSpace(serviceName, nameof(serviceName));

            using (var sc = new ServiceController(serviceName))
            {
                // Start mode is set to Automatic before the status is checked, so even a service
                // this method leaves alone will start at boot.
                ServiceHelper.ChangeStartMode(sc, ServiceStartMode.Automatic);

                // Only Stopped triggers a start, with a wait of up to one minute; a longer wait
                // throws a timeout. Running, paused and pending services are left as they are, and
                // a status outside these cases throws ArgumentOutOfRangeException.
                switch (sc.Status)
                {
                    case ServiceControllerStatus.Running:
                        break;
                    case ServiceControllerStatus.Stopped:
                        sc.Start();
                        sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(1));
                        break;
                    case ServiceControllerStatus.Paused:
                    case ServiceControllerStatus.StopPending:
                    case ServiceControllerStatus.StartPending:
                    case ServiceControllerStatus.ContinuePending:
                    case ServiceControllerStatus.PausePending:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
