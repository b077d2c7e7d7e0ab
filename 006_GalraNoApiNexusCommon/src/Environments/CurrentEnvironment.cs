/*
 * Picks the active environment definition by reading the "Environment" app setting, defaulting to
 * "Production", and returning the first injected IEnvironment whose Environment name equals that
 * value.
 */
using System.Collections.Generic;
using System.Linq;
using GalraNo.Api.Nexus.Common.Providers;

namespace GalraNo.Api.Nexus.Common.Environments
{
  public class CurrentEnvironment : ICurrentEnvironment
  {
    private readonly IConfigurationManagerProvider _configurationManagerProvider;
    private readonly IEnumerable<IEnvironment> _environments;

    public CurrentEnvironment(IConfigurationManagerProvider configurationManagerProvider, IEnumerable<IEnvironment> environments)
    {
      _configurationManagerProvider = configurationManagerProvider;
      _environments = environments;
    }
    public IEnvironment GetCurrentEnvironment()
    {
      var environmentType = _configurationManagerProvider.GetAppSettingWithDefault("Environment", "Production"); 
      // Ordinal, case-sensitive comparison: a setting of "development" matches nothing, and any
      // unmatched value returns null.
      return _environments.FirstOrDefault(env => env.Environment.Equals(environmentType));
    }
  }
}
