/*
 * Registry reads by key path: list subkey names or read one named value as a string.
 */
using System.Collections.Generic;

namespace GalraNo.Api.Nexus.Common.Providers
{
    public interface IRegistryProvider
    {
        List<string> GetSubKeyNames(string key);
        string GetSubKeyValue(string key, string value);
    }
}
