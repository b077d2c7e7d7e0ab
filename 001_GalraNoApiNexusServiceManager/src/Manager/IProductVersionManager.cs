/*
 * Creates a ProductVersionRequest for one service type, with an int progress value passed
 * alongside it.
 */
using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.ServiceManager.Manager
{
    public interface IProductVersionManager
    {
        /// <summary>
        /// Creates Product version request
        /// </summary>
        ProductVersionRequest CreateProductVersionRequest(ServiceType serviceType, int progress);
    }
}
