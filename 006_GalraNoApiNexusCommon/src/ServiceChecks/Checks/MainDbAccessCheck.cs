/*
 * Checks access to the database named by the Main connection setting by passing that name to the
 * shared SQL access check, which opens a connection and runs a trivial query.
 */
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using GalraNo.Api.Nexus.Common.Providers;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Checks
{
    public class MainDbAccessCheck : SqlDbAccessCheck
    {
        public MainDbAccessCheck(IServiceCheckManager serviceCheckManager
            , IServiceCheckHelper serviceCheckHelper
            , ILogger logger
            , IContextHelperProvider contextHelperProvider)
            : base(serviceCheckManager
                , serviceCheckHelper
                , logger
                , contextHelperProvider)
        {
        }

        public override System.Threading.Tasks.Task Execute()
        {
            // "Main" is the connection name that the context helper provider resolves.
            return Execute("Main");
        }
    }
}
