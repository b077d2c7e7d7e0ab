using System;

namespace GalraNo.Api.Nexus.Common.Cryptography
{
    /// <summary>
    /// Base64 length of n bytes: round n up to a multiple of three, then multiply by 4/3, so 4
    /// bytes give 8.
    /// </summary>
    public static class Base64Helpers
    {
        public static int GetBase64Length(int normalLength)
        {
            int extra = (normalLength % 3 != 0) ? (3 - (normalLength % 3)) : 0;
            return (int)Math.Ceiling(((double)(normalLength + extra) * 4) / 3);
        }
    }
}
