using System.Collections.Generic;
using System.Net.Http;
using GalraNo.Api.Common.Authentication;

namespace GalraNo.Api.Nexus.Common.Authorization
{
    /// <summary>
    /// Signs a call to the management API: the consumer id is the credential and the secret is the
    /// signing key as it stands (no hash is derived from it). Gives the Authorization
    /// ("GALRANO-AMB-API-V2 Credential=..., Signature=..."), X-NG-Date and X-NG-Product headers.
    /// </summary>
    public class InternalAuthorization : IInternalAuthorization
    {
        private readonly IAuthorizationProvider _authorizationProvider;

        public InternalAuthorization(IAuthorizationProvider authorizationProvider)
        {
            _authorizationProvider = authorizationProvider;
        }

        public Dictionary<string, string> GenerateInternalAuthHeaders(string url, string consumerId, string secret, string body, string productName, HttpMethod method)
        {
            return _authorizationProvider.GenerateAuthHeaders(new AuthorizationRequest
            {
                Schema = AuthorizationHeaderSchema.GalranoAmbApiV2,
                ProductId = productName,
                Url = url,
                Method = method.Method,
                Body = body,
                UserName = consumerId,
                Email = consumerId,
                PasswordHash = secret
            });
        }
    }
}
