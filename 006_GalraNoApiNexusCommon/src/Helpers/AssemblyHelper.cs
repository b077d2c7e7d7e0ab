using System;
using System.Linq;
using System.Reflection;

namespace GalraNo.Api.Nexus.Common.Helpers
{
  /// <summary>
  /// Reads the entry assembly for ServiceInformationHelper.GetCompanyName, the same way 001's
  /// InstallInfoProvider does: the first attribute of a type, and the entry point's namespace.
  /// </summary>
  public class AssemblyHelper : IAssemblyHelper
  {
    public Assembly GetEntryAssembly()
    {
      return Assembly.GetEntryAssembly();
    }

    public T GetCustomAttributes<T>(Assembly assembly) where T : Attribute
    {
      return assembly.GetCustomAttributes<T>().FirstOrDefault();
    }

    public string GetNameSpaceFromEntryAssembly(Assembly assembly)
    {
      return assembly.EntryPoint?.ReflectedType?.Namespace;
    }
  }
}
