/*
 * Turns an object's properties into a name-to-value dictionary by reflection. By default it takes
 * only public instance properties declared on the runtime type itself, not inherited ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalraNo.Api.Nexus.Common.Extensions
{
  public static class ObjectExtensions
  {
    public static IDictionary<string, object> AsDictionary(
      this object source,
      StringComparer comparer, 
      System.Reflection.BindingFlags bindingAttr = System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
    {
      // Keys use the given comparer, so with StringComparer.OrdinalIgnoreCase two properties named
      // Id and ID collide and ToDictionary throws ArgumentException.
      return source.GetType().GetProperties(bindingAttr).ToDictionary
      (
          propInfo => propInfo.Name,
          propInfo => propInfo.GetValue(source, null),
          comparer
      );
    }
  }
}
