/*
 * Builds the three HTTP headers for a signed call. It checks the request, looks up the header
 * names and formats for its schema, and stamps a UTC request date if none was given. It then asks
 * the injected ISignatureProvider for the signature and puts it into the authorization header with
 * the credential. The date is stored on the request before signing, so the signature and the date
 * header always use the same value.
 */
using System;
using System.Collections.Generic;

namespace GalraNo.Api.Common.Authentication
{
    public class AuthorizationProvider : IAuthorizationProvider
    {
        private readonly ISignatureProvider _signatureProvider;

        public AuthorizationProvider(ISignatureProvider signatureProvider)
        {
            _signatureProvider = signatureProvider;
        }

        public Dictionary<string, string> GenerateAuthHeaders(AuthorizationRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            if (request.Schema == AuthorizationHeaderSchema.Undefined)
                throw new ArgumentException("Authorization requestData schema cannot be undefined");

            if (string.IsNullOrWhiteSpace(request.ProductId))
                throw new ArgumentNullException("ProductId");


            var schema = AuthorizationSchema.Create(request.Schema);

            // This writes into the caller's request object, so a reused request keeps the first
            // date it was given.
            if (string.IsNullOrWhiteSpace(request.RequestDate))
                request.RequestDate = DateTime.UtcNow.ToString(schema.RequestDateFormat);

            var signature = _signatureProvider.GenerateSignature(request);
            // The credential is Email, or UserName when Email is null, in its original case, while
            // the string to sign uses it lowercased. All four schemas use three distinct header
            // keys, so this initializer never hits a duplicate key.
            return new Dictionary<string, string>
                {
                    {schema.AuthHeaderKey, string.Format(schema.Schema,request.Email ?? request.UserName, signature)},
                    {schema.RequestDateHeaderKey,request.RequestDate },
                    {schema.ProductHeaderKey,request.ProductId }
                };
        }
    }
}
