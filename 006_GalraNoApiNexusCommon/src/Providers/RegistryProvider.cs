/*
 * Reads keys under HKEY_LOCAL_MACHINE, opening the named subkey read-only on each call and
 * disposing it afterwards. A missing key makes both methods return null, and GetSubKeyValue also
 * returns null for a missing value.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace GalraNo.Api.Nexus.Common.Providers
{
    public class RegistryProvider : IRegistryProvider
    {
        public List<string> GetSubKeyNames(string key)
        {
            using var subKey = OpenSubKey(key);
            return subKey?.GetSubKeyNames().ToList();
        }

        public string GetSubKeyValue(string key, string value)
        {
            using var subKey = OpenSubKey(key);
            return subKey?.GetValue(value)?.ToString();
        }

        private RegistryKey OpenSubKey(string key)
        {
            return Registry.LocalMachine.OpenSubKey(key);
        }
    }
}
