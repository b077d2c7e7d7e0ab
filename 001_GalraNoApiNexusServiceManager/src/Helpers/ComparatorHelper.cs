/*
 * Compares two values of any type using the default equality comparer for that type.
 */
using System;
using System.Collections.Generic;

namespace GalraNo.Api.Nexus.ServiceManager.Helpers
{
    public class ComparatorHelper
    {
        public static bool AreEqual<T>(T t1, T t2) { return EqualityComparer<T>.Default.Equals(t1, t2); }

    }
}
