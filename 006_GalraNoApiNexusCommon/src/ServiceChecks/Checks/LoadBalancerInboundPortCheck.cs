/*
 * Checks that at least one port in the load balancer listening range is free, reading the range
 * from the LbApiListenPortRange app setting. Text that fails to parse falls back to 11010-11029.
 * An exception while reading sets 0-0, which IsConfigurationValid rejects because the low port
 * must be above zero.
 */
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using GalraNo.Api.Nexus.Common.Providers;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Checks
{
    public class LoadBalancerInboundPortCheck : InboundPortCheck
    {
        public LoadBalancerInboundPortCheck(IServiceCheckManager serviceCheckManager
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
                const string settingName = "LbApiListenPortRange";
                var portRangeText = configurationManagerProvider.GetAppSettingWithDefault(settingName, "11010-11029");
                // Example: a setting of "11029-11010" is rejected for its order, so the default
                // range 11010-11029 is used.
                PortRange = ParsePortRangeText(portRangeText) ?? new PortNumbers(11010, 11029);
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
