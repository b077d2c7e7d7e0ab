using System;
using System.Runtime.CompilerServices;

namespace GalraNo.Api.Nexus.Common.Cryptography
{
    /// <summary>
    /// Compares two Hmacs in constant time.
    /// </summary>
    public static class HmacComparer
    {
        /// <summary>
        /// Returns true if the hmacs are equal and both have the given length, otherwise false.
        /// </summary>
        /// <param name="hmac1">HMAC sent to us, probably</param>
        /// <param name="hmac2">HMAC we computed</param>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static bool Compare(byte[] hmac1, byte[] hmac2, int hashLength)
        {
            // A length mismatch resizes only the local reference, padding or truncating it, so the
            // loop always runs hashLength times. The result is then forced to false.
            bool resultWasReallocated = false;
            if (hmac1.Length != hashLength) { Array.Resize(ref hmac1, hashLength);  resultWasReallocated = true; }
            if (hmac2.Length != hashLength) { Array.Resize(ref hmac2, hashLength);  resultWasReallocated = true; }

            bool retval = true;

            // There is no early exit, so the timing does not depend on where the first mismatch
            // is.
            for (int i = 0; i < hashLength; i++)
            {
                if (hmac1[i] != hmac2[i])
                {
                    retval = false;
                }
            }

            if (!resultWasReallocated)
                return retval;

            return false;
        }
    }
}
