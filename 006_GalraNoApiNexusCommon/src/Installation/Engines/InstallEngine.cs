/*
 * Registers a Windows service and then starts it. When isTopShelf is set, the service executable
 * itself runs with "install" arguments; otherwise sc.exe runs with "create". The command output is
 * checked, then ServiceController stops the service if it is running, starts it and reports
 * progress. Every failure, including a failed argument check, is rethrown as a new Exception whose
 * message combines the original message and its inner exception.
 */
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Common.Validation;
using System;
using System.Diagnostics;
using System.ServiceProcess;
using ServiceType = GalraNo.Api.Nexus.Common.Enums.ServiceType;

namespace GalraNo.Api.Nexus.Common.Installation.Engines
{
    public class InstallEngine : IInstallEngine
    {
        private readonly ILogger _logger;
        private readonly IProgress<ProgressReporting> _progress;

        public InstallEngine(ILogger logger, IProgress<ProgressReporting> progress)
        {
            _logger = logger;
            _progress = progress;
        }

        /// <summary>
        /// progress is only passed into the single ProgressReporting sent just before the service
        /// starts.
        /// </summary>
        public void InstallService(string servicePath, string serviceName, string displayName, bool isTopShelf,
            ServiceType serviceType, int progress, string additionalArguments = "")
        {
            try
            {
                Check.Argument.IsNotNullOrWhiteSpace(servicePath, "servicePath");
                Check.Argument.IsNotNullOrWhiteSpace(serviceName, "serviceName");
                Check.Argument.IsNotNullOrWhiteSpace(displayName, "displayName");
                Check.Argument.IsNotNull<ServiceType>(serviceType, "serviceType");

                string output;
                string serviceOutputError;
                bool isSuccessful;

                using (var process = new Process())
                {
                    string arguments;

                    if (isTopShelf)
                    {
                        // Quotes are removed so a value cannot close the surrounding quotes early.
                        // For example, My "Svc" becomes My Svc.
                        arguments =
                            $"install -servicename \"{StripQuotes(serviceName)}\" -displayname \"{StripQuotes(displayName)}\"";
                    }
                    else
                    {
                        // sc.exe expects a space after "binPath=", "DisplayName=" and "start=".
                        // "start= auto" makes the service start automatically.
                        arguments = $"create \"{StripQuotes(serviceName)}\" binPath= \"{StripQuotes(servicePath)}\" DisplayName= \"{StripQuotes(displayName)}\" start= auto";
                    }

                    // Appended as given, without removing quotes.
                    if (!string.IsNullOrWhiteSpace(additionalArguments))
                        arguments = arguments + " " + additionalArguments;

                    process.StartInfo.Arguments = arguments;
                    process.StartInfo.CreateNoWindow = true;
                    // In TopShelf mode the service executable at servicePath is the program
                    // launched.
                    process.StartInfo.FileName = isTopShelf ? servicePath : "sc.exe";

                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.Start();

                    // Both streams are read before the wait so that full pipes cannot block the
                    // child process.
                    var outputTask = process.StandardOutput.ReadToEndAsync();
                    var errorTask = process.StandardError.ReadToEndAsync();

                    // Waits at most 300000 ms (5 minutes), then kills the process. A timeout alone
                    // is not fatal if the output contains "successfully".
                    isSuccessful = process.WaitForExit(300000);
                    if (!isSuccessful)
                        process.Kill();
                    output = outputTask.Result;
                    serviceOutputError = errorTask.Result;
                }

                if (!string.IsNullOrWhiteSpace(serviceOutputError))
                    _logger.Error("Error on install: " + serviceOutputError);

                _logger.Info("Output on install: " + output);

                // Any stderr text, or "exception" in stdout, throws even after a normal exit.
                // After a timeout, the run counts as passed only if stdout contains "successfully"
                // (any case).
                if (!string.IsNullOrWhiteSpace(serviceOutputError) ||
                    output.ToLower().Contains("exception") ||
                    (!isSuccessful && !output.ToLower().Contains("successfully")))
                    throw new Exception("Output:" + output + ". Error:" + serviceOutputError);

                // A service found running is stopped first, waiting up to three minutes for it to
                // stop. The start and the three-minute wait happen only if the status reads Stopped
                // at this point.
                using (var controller = new ServiceController(serviceName))
                {
                    if (controller.Status == ServiceControllerStatus.Running)
                    {
                        controller.Stop();
                        controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(3));
                    }

                    if (controller.Status == ServiceControllerStatus.Stopped)
                    {
                        _progress.Report(new ProgressReporting(progress, "Service Has Installed And Is Starting Up",
                            serviceType));

                        controller.Start();

                        // If the status is not reached within the limit, WaitForStatus throws a
                        // timeout exception, which ends in the catch below.
                        controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(3));
                    }
                }
            }
            catch (Exception exception)
            {
                // The exception that is rethrown is a plain Exception, so callers lose the
                // original type and stack trace and see only its message text.
                _logger.Debug($"Error:{exception.Message}. Inner Exception: {exception.InnerException}");

                throw new Exception($"Error Message:{exception.Message}. Inner Exception: {exception.InnerException}");
            }
        }

        /// <summary>
        /// Returns null for null input.
        /// </summary>
        private static string StripQuotes(string value)
        {
            return value?.Replace("\"", string.Empty);
        }
    }
}
