/*
 * Extends the auto-upgrade reader with delete and create, while Save returns a Task to await.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Repository;

public interface IAutoUpgradeWritableRepository : IAutoUpgradeReadOnlyRepository
{
    void Delete(AutoUpgrade upgrade);

    void Create(AutoUpgrade upgrade);

    Task Save();
}
