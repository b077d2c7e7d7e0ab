/*
 * Checks that at least one port in the client manager listening range is free, reading the range
 * from the ClientMgmtApiListenPortRange app setting. Text that fails to parse falls back to
 * 11070-11089. An exception while reading sets 0-0, which IsConfigurationValid rejects because the
 * low port must be above zero.
 */
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using GalraNo.Api.Nexus.Common.Providers;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Checks
{
    public class ClientManagerInboundPortCheck : InboundPortCheck
    {
        public ClientManagerInboundPortCheck(IServiceCheckManager serviceCheckManager
            , IServiceCheckHelper serviceCheckHelper
            , ILogger logger
            , IIPGlobalPropertiesProvider ipGlobalPropertiesProvider
            , IConfigurationManagerProvider configurationManagerProvider)
            : base(serviceCheckManager
                , serviceCheckHelper
                , logger
                , ipGlobalPropertiesProvider)
        {
            try
            {
                const string settingName = "ClientMgmtApiListenPortRange";
                var portRangeText = configurationManagerProvider.GetAppSettingWithDefault(settingName, "11070-11089");
                // Example: a setting of "11089-11070" is rejected for its order, so the default
                // range 11070-11089 is used.
                PortRange = ParsePortRangeText(portRangeText) ?? new PortNumbers(11070, 11089);
            }
            catch (System.Exception exception)
            {
                PortRange = new PortNumbers(0, 0);
                LogError($"Could not properly construct {GetType().Name}", exception);
            }
        }

        public override System.Threading.Tasks.Task Execute()
        {
            // All the work is in the base class; this type only supplies the range.
            return InternalExecute();
        }
    }
}
