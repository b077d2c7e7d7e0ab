using System;
using System.Security;
using GalraNo.Api.Common.Encryption;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    /// <summary>
    /// The EHR's user_mstr password hash of a login and password: the "nghash" SHA-1 hex that
    /// 006's DefaultHashProvider.NGEncryptPassword computes (and 004's SignatureProvider takes as
    /// the secret key). Its hex stays within user_mstr.password's 40 characters whatever the
    /// SHATypes asked for.
    /// </summary>
    public sealed class NGSHA : IDisposable
    {
        private readonly Nexus.Common.Cryptography.DefaultHashProvider _hashProvider = new Nexus.Common.Cryptography.DefaultHashProvider();

        public NGSHA(SHATypes shaType)
        {
        }

        public string NGEncryptPassword(string loginId, string password)
        {
            using (var securePassword = new SecureString())
            {
                foreach (var c in password)
                {
                    securePassword.AppendChar(c);
                }

                return _hashProvider.NGEncryptPassword(loginId, securePassword);
            }
        }

        public void Dispose()
        {
        }
    }
}
