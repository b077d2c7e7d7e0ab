/*
 * Reads an app setting by key as type T; the caller supplies a default value of that same type.
 */
namespace GalraNo.Api.Nexus.Common.Providers
{
    public interface IConfigurationManagerProvider
    {
        T GetAppSettingWithDefault<T>(string key, T defaultValue);
    }
}
