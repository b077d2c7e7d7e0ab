/*
 * Disposable read access to mobile licenses as one query over all of them.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
	public interface IMobileLicenseReadOnlyRepository
        : IDisposable
    {
        IQueryable<MobileLicense> GetMobileLicenses();
    }
}
