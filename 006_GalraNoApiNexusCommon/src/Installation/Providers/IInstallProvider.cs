/*
 * Entry point that runs an installation for a context and returns an InstallationErrorResult; it
 * receives the CancellationTokenSource itself, so it can cancel as well as observe.
 */
using System.Threading;
using System.Threading.Tasks;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Installation.Providers
{
    public interface IInstallProvider
    {
        Task<InstallationErrorResult> BeginInstallation(InstallStepsContext installStepsContext, CancellationTokenSource cancellationTokenSource);
    }
}
