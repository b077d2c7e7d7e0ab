using GalraNo.Api.Nexus.Installer.SecurityHelper.Core.Security;

namespace GalraNo.Api.Nexus.Installer.SecurityHelper.Client
{
    /// <summary>
    /// Hands out the security service. The service runs in the caller's process, so there is no
    /// helper service to start or remove.
    /// </summary>
    public class SecurityServiceProvider : IDisposable
    {
        /// <summary>
        /// Gets the security service; with localSystem set, built-in rights are those of the
        /// LocalSystem account.
        /// </summary>
        public Task<ISecurityService> GetService(bool localSystem)
        {
            return Task.FromResult<ISecurityService>(new SecurityService(localSystem));
        }

        /// <summary>
        /// Removes the helper service; in-process there is none, so this completes at once.
        /// </summary>
        public static Task RemoveService()
        {
            return Task.CompletedTask;
        }

        public void Dispose()
        {
        }
    }
}
