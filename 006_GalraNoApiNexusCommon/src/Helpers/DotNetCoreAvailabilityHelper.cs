/*
 * Checks whether a .NET Core hosting bundle at or above MinimumDotNetCoreVersion (3.1.3) is
 * installed, using three separate public checks. One reads registry subkeys, one reads the
 * version-named shared runtime folders under Program Files, and one reads the output of "dotnet
 * --list-runtimes". The folder and CLI checks pass only when both Microsoft.AspNetCore.App and
 * Microsoft.NETCore.App reach the minimum. Registry, file system and process access go through the
 * injected providers and IExternalProcessHelper. Each public scan logs its failures and returns
 * false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.Providers;
using GalraNo.Api.Nexus.Common.Providers.FileSystem;

namespace GalraNo.Api.Nexus.Common.Helpers
{
    public class DotNetCoreAvailabilityHelper : IDotNetCoreAvailabilityHelper
    {
        /// <summary>
        /// Fixed folder that the CLI check looks for in PATH (case-insensitive substring) and that
        /// it uses as the folder of dotnet.exe.
        /// </summary>
        private readonly string CliPath = "C:\\Program Files\\dotnet";
        private readonly ILogger _logger;
        private readonly IRegistryProvider _registryProvider;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly IExternalProcessHelper _externalProcessHelper;

        /// <summary>
        /// Versions are compared component by component, not as text, so 3.1.10 &gt;= 3.1.3. A
        /// two-part value such as "3.1" has an undefined build number, which sorts below 3, so it
        /// fails the check.
        /// </summary>
        public Version MinimumDotNetCoreVersion => new Version(3, 1, 3);

        public string ExeFileName => "dotnet-hosting-3.1.3-win.exe";

        public string DotNetCoreUrl => "https://download.visualstudio.microsoft.com/download/pr/ff658e5a-c017-4a63-9ffe-e53865963848/15875eef1f0b8e25974846e4a4518135/dotnet-hosting-3.1.3-win.exe";

        public DotNetCoreAvailabilityHelper(ILogger logger, IRegistryProvider registryProvider, IFileSystemProvider fileSystemProvider, IExternalProcessHelper externalProcessHelper)
        {
            _logger = logger;
            _registryProvider = registryProvider;
            _fileSystemProvider = fileSystemProvider;
            _externalProcessHelper = externalProcessHelper;
        }

        /// <summary>
        /// Returns true at the first subkey that passes three tests: its name contains "Windows
        /// Server Hosting", its fourth space-separated word is a version at or above the minimum,
        /// and its ThisVersionInstalled value is "y" (ignoring case and surrounding spaces).
        /// </summary>
        public bool ScanRegistryForDotNetCore()
        {
            try
            {
                var netCoreKeyNames = _registryProvider.GetSubKeyNames("SOFTWARE\\WOW6432Node\\Microsoft\\Updates\\.NET Core");

                // A null list is treated like an empty one and falls through to the warning below.
                if (netCoreKeyNames != null)
                {
                    foreach (var netCoreKeyName in netCoreKeyNames)
                    {
                        // A fourth word that does not parse as a Version throws here and is
                        // swallowed, so the loop simply goes on to the next key.
                        try
                        {
                            if (netCoreKeyName.Contains("Windows Server Hosting"))
                            {
                                // For example, "Microsoft .NET Core 3.1.5 - Windows Server
                                // Hosting" splits into Microsoft, .NET, Core, 3.1.5, and so on, so
                                // index 3 gives "3.1.5".
                                var netCoreNameSplitted = netCoreKeyName.Split(' ');

                                if (netCoreNameSplitted.Length >= 4)
                                {
                                    var version = new Version(netCoreNameSplitted[3]);

                                    if (version >= MinimumDotNetCoreVersion)
                                    {
                                        var thisVersionInstalled = _registryProvider.GetSubKeyValue("SOFTWARE\\WOW6432Node\\Microsoft\\Updates\\.NET Core\\" + netCoreKeyName, "ThisVersionInstalled");
                                        if (thisVersionInstalled != null)
                                            if (thisVersionInstalled.ToLower().Trim() == "y")
                                                return true;
                                    }
                                }
                               
                            }
                        }
                        catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only a failure while listing the keys lands here. Failures on a single key are
                // swallowed inside the loop.
                _logger.Error($"Could not determine .NET Core Installation through registry: {ex}");
                return false;
            }

            // Reached when no key qualifies, including when the key list was null.
            _logger.Warn("Could not find .NET Core installation through the registry.");

            return false;
        }

        /// <summary>
        /// Both shared folders must exist, and each must hold a version-named subfolder at or above
        /// the minimum.
        /// </summary>
        public bool ScanDirectoryForDotNetCore()
        {
            try
            {
                var programFilesFolderDrive = _fileSystemProvider.GetProgramFilesFolder();

                // Paths are joined by plain concatenation, so "C:\Program Files" gives "C:\Program
                // Files\dotnet\shared\Microsoft.AspNetCore.App".
                var aspNetCoreParentDirectory = programFilesFolderDrive + @"\dotnet\shared\Microsoft.AspNetCore.App";
                var netCoreParentDirectory = programFilesFolderDrive + @"\dotnet\shared\Microsoft.NETCore.App";

                if (_fileSystemProvider.DirectoryExists(aspNetCoreParentDirectory) && _fileSystemProvider.DirectoryExists(netCoreParentDirectory))
                {
                    var minimumAspNetCoreDetected = ScanForMinimumRequiredNetCoreVersionDirectory(aspNetCoreParentDirectory);
                    var minimumNetCoreDetected = ScanForMinimumRequiredNetCoreVersionDirectory(netCoreParentDirectory);

                    if (minimumNetCoreDetected && minimumAspNetCoreDetected)
                    {
                        _logger.Info(".NET Core installation was found in the directory");
                        
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // A subfolder name that fails to parse as a version is thrown from the helper and
                // ends here with false.
                _logger.Error(ex);

                return false;
            }

            _logger.Warn("Could not find .NET Core installation directory");

            return false;
        }

        /// <summary>
        /// Used for both shared folders, and returns on the first
        /// qualifying folder. A folder name that is not a plain version makes new Version throw.
        /// The caller then reports false.
        /// </summary>
        private bool ScanForMinimumRequiredNetCoreVersionDirectory(string parentDirectory)
        {
            var directories = _fileSystemProvider.GetDirectories(parentDirectory);

            foreach (var directory in directories)
            {
                var subDirectoryInfo = _fileSystemProvider.GetDirectoryInfo(directory);

                // Only the last path segment is parsed. For example, "3.1.3" equals the minimum
                // and qualifies, while "3.1.2" does not.
                var version = new Version(subDirectoryInfo.Name);

                if (version >= MinimumDotNetCoreVersion)
                {
                    return true;
                }
            }

            // An empty parent folder also ends here.
            _logger.Warn("Could not find AspNet Core directory");

            return false;
        }

        public bool ScanCliOutputForDotNetCore()
        {
            try
            {
                var pathEnvironment = _fileSystemProvider.GetEnvironmentVariable("PATH");

                // If PATH is empty or lacks CliPath, nothing runs and the method returns false
                // without logging a warning.
                if (!string.IsNullOrWhiteSpace(pathEnvironment) && pathEnvironment.ToLower().Contains(CliPath.ToLower()))
                {
                    var result = DisplayDotNetCoreCliOutput(CliPath);

                    // A missing dotnet.exe or a failed run returns false before any parsing is
                    // done.
                    if (!result.Successful)
                        return false;

                    _logger.Info("Currently installed .NET Core Versions: " + result.Output);
                    
                    if (DetermineHostingBundleInstallationThroughCli(result.Output))
                        return true;
                }
            }
            catch (Exception exception)
            {
                _logger.Error($"Could not determine if dotnet core was installed through the CLI output: {exception}");

                return false;
            }


            return false;
        }

        /// <summary>
        /// If dotnet.exe is absent, returns a failed result that carries the message in Output and
        /// starts no process. Otherwise the exe runs through "cmd.exe /C", with its path quoted
        /// because it contains a space.
        /// </summary>
        private ExternalProcessResult DisplayDotNetCoreCliOutput(string dotNetPath)
        {
            var exePath = dotNetPath + @"\dotnet.exe";

            if (!_fileSystemProvider.FileExists(exePath))
                return new ExternalProcessResult{Successful = false, Output = exePath + " could not be found"};

            var arguments = "/C \"" + exePath + "\" --list-runtimes";

            return _externalProcessHelper.RunExternalProcess("cmd.exe", arguments, ProcessWindowStyle.Hidden);
        }

        private bool DetermineHostingBundleInstallationThroughCli(string output)
        {
            // Splits on CRLF, CR or LF, so each line becomes one entry whatever line ending the
            // output uses. CRLF is listed first so it counts as a single separator.
            var outputRunTimes = output.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None).ToList();

            var isNetCoreAppAvailable = ScanForMinimumRequiredNetCoreVersionFromCli("Microsoft.AspNetCore.App", outputRunTimes);
            var isNetCoreRuntimeAvailable = ScanForMinimumRequiredNetCoreVersionFromCli("Microsoft.NETCore.App",outputRunTimes);

            return isNetCoreAppAvailable && isNetCoreRuntimeAvailable;
        }

        /// <summary>
        /// Checks only lines that contain productName. The second non-blank word is parsed as the
        /// version. For example, "Microsoft.NETCore.App 3.1.3 [C:\Program
        /// Files\dotnet\shared\Microsoft.NETCore.App]" yields "3.1.3", which qualifies.
        /// </summary>
        private bool ScanForMinimumRequiredNetCoreVersionFromCli(string productName, List<string> outputRunTimes)
        {
            foreach (var runtime in outputRunTimes.Where(x => x.Contains(productName)).ToList())
            {
                // A line whose second word is not a version throws and is skipped, and the search
                // goes on.
                try
                {
                    var runtimeItems = runtime.Split(' ').ToList().Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
                
                    if (runtimeItems.Count >= 2)
                    {
                        var detectedVersion = new Version(runtimeItems[1]);

                        if (detectedVersion >= MinimumDotNetCoreVersion)
                            return true;
                    }
                }
                catch { }
            }

            _logger.Warn("Could not find AspNet Core directory");
            return false;
        }

    }

    
}
