/*
 * Extends the license reader with add, save and delete of single licenses, plus an Update that
 * takes no arguments.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository
{
	public interface IMobileLicenseWritableRepository
        : IMobileLicenseReadOnlyRepository
    {
        void Add(MobileLicense mobileLicense);

        MobileLicense SaveLicense(MobileLicense mobileLicense);

        void Delete(MobileLicense license);

        void Update();
    }
}
