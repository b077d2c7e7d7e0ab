/*
 * Static guards that throw when an argument is null, blank text or not a positive int; each rule
 * throws its own exception type carrying the argument name.
 */
using System;

namespace GalraNo.Api.Nexus.Common.Validation
{
    /// <summary>
    /// Argument guards: Check.Argument.IsNotNull(value, nameof(value)).
    /// </summary>
    public static class Check
    {
        public static class Argument
        {
            public static void IsNotNull<T>(T argument, string argumentName)
            {
                // For a non-nullable value type, argument == null is never true, so this guard
                // always passes.
                if (argument == null)
                    throw new ArgumentNullException(argumentName);
            }

            public static void IsNotNullOrWhiteSpace(string argument, string argumentName)
            {
                if (string.IsNullOrWhiteSpace(argument))
                    throw new ArgumentException("The value cannot be null, empty or white space.", argumentName);
            }

            public static void IsGreaterThanZero(int argument, string argumentName)
            {
                // Zero is rejected along with negatives: 0 and -1 throw, 1 passes.
                if (argument <= 0)
                    throw new ArgumentOutOfRangeException(argumentName, argument, "The value must be greater than zero.");
            }
        }
    }
}
