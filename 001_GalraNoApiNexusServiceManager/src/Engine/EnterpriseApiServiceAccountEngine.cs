/*
 * Soft-deletes one Enterprise API service account. It resolves an installer repository from the
 * StructureMap container and deactivates the user whose id is held in m_ServiceAccountUserId.
 */
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Repository;
using StructureMap;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    public class EnterpriseApiServiceAccountEngine : IEnterpriseApiServiceAccountEngine
    {
        private readonly IContainer _container;
        private readonly ILogger _logger;
        /// <summary>
        /// This field is public and writable, so a caller can set another id before calling
        /// SoftDeleteEnterpriseApiServiceAccount; otherwise the fixed default is used.
        /// </summary>
        public int m_ServiceAccountUserId = -3145;

        public EnterpriseApiServiceAccountEngine(IContainer container, ILogger logger)
        {
            _container = container;
            _logger = logger;
        }

        public void SoftDeleteEnterpriseApiServiceAccount()
        {
            _logger.Info($"Attempting to soft delete Enterprise API Service Account with userId: {m_ServiceAccountUserId}");
            using (var repository = _container.GetInstance<IInstallerRepository>())
            {
                repository.DeactivateEnterpriseApiServiceUser(m_ServiceAccountUserId);
            }
        }
    }
}
