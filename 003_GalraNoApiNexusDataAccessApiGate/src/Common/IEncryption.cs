/*
 * Contract for decrypting cipher text with a password that is also disposable, so implementations
 * can sit in using blocks.
 */
using System;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.Common
{
    public interface IEncryption : IDisposable
    {
        #region Public Methods
        string Decrypt(string cypherText, string password);
        #endregion Public Methods
    }
}
