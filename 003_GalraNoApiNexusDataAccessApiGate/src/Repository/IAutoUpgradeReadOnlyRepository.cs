/*
 * Disposable read access to auto-upgrade records as a query over all of them.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository;

public interface IAutoUpgradeReadOnlyRepository : IDisposable
{
    IQueryable<AutoUpgrade> GetAllAutoUpgrades();
}
