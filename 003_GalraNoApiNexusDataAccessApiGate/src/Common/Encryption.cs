/*
 * Decrypts cipher text with a password by passing both straight to NGAES.Decrypt; the class holds
 * no state, so disposing it releases nothing.
 */
using GalraNo.Core.Cryptography;
using System;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Common
{
    public class Encryption : IEncryption
    {
        #region Public Methods
        public string Decrypt(string cypherText, string password)
        {
            return NGAES.Decrypt(cypherText, password);
        }
        #endregion Public Methods

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// This is empty because there is nothing for either the disposing path or the finalizer
        /// path to free.
        /// </summary>
        private void Dispose(bool disposing)
        {
        }
        #endregion IDisposable
    }
}
