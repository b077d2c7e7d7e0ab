/*
 * Checks for .NET Core at MinimumDotNetCoreVersion or later by registry, directory or CLI output;
 * it also gives the installer name and URL.
 */
using System;

namespace GalraNo.Api.Nexus.Common.Helpers
{
    public interface IDotNetCoreAvailabilityHelper
    {
        Version MinimumDotNetCoreVersion { get; }
        string ExeFileName { get; }
        string DotNetCoreUrl { get; }
        bool ScanRegistryForDotNetCore();
        bool ScanDirectoryForDotNetCore();
        bool ScanCliOutputForDotNetCore();
    }
}
