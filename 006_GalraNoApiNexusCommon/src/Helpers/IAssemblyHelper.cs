/*
 * Entry-assembly lookup, an assembly's first attribute of a type, and its entry point's namespace.
 */
using System;
using System.Reflection;

namespace GalraNo.Api.Nexus.Common.Helpers
{
  public interface IAssemblyHelper
  {
    Assembly GetEntryAssembly();
    T GetCustomAttributes<T>(Assembly assembly) where T : Attribute;
    string GetNameSpaceFromEntryAssembly(Assembly assembly);
  }
}
