/*
 * Maps each defined AuthorizationHeaderSchema value to an immutable set of header names, a date
 * format and a composite format for the authorization value. AuthorizationProvider and
 * SignatureProvider.GetCurlString get their instances through Create, which builds a new object on
 * every call. The schemas differ only in the scheme prefix and, for NgDeveloper, in the date
 * format.
 */
using System;

namespace GalraNo.Api.Common.Authentication
{
    public class AuthorizationSchema
    {
        public string AuthHeaderKey { get; }
        public string Schema { get; }
        public string RequestDateFormat { get; }
        public string ProductHeaderKey { get; }
        public string RequestDateHeaderKey { get; }

        /// <summary>
        /// Undefined, or any value without a case, reaches the default branch and throws
        /// ArgumentException.
        /// </summary>
        public static AuthorizationSchema Create(AuthorizationHeaderSchema schema)
        {
            switch (schema)
            {
                case AuthorizationHeaderSchema.GalranoAmbApiV2:
                    // In the format, {0} is the credential and {1} is the signature: credential
                    // "user1" and signature "AB12" give "GALRANO-AMB-API-V2 Credential=user1,
                    // Signature=AB12". In the date format, T and Z are copied as literal
                    // characters.
                    return new AuthorizationSchema("Authorization", 
                        "GALRANO-AMB-API-V2 Credential={0}, Signature={1}", 
                        "X-NG-Date", 
                        "yyyy-MM-ddTHH:mm:ssZ", 
                        "X-NG-Product");

                case AuthorizationHeaderSchema.GalranoCldApiV2:
                    return new AuthorizationSchema("Authorization", 
                        "GALRANO-CLD-API-V2 Credential={0}, Signature={1}", 
                        "X-NG-Date", 
                        "yyyy-MM-ddTHH:mm:ssZ", 
                        "X-NG-Product");

                case AuthorizationHeaderSchema.GalranoCldNativeApiV2:
                    return new AuthorizationSchema("Authorization", 
                        "GALRANO-CLD-NATIVE-API-V2 Credential={0}, Signature={1}", 
                        "X-NG-Date", 
                        "yyyy-MM-ddTHH:mm:ssZ", 
                        "X-NG-Product");

                // Signs 001's developer-portal calls (CloudAuthorizationSigGeneratorEngine), whose
                // request date is UTC to the second without a zone suffix.
                case AuthorizationHeaderSchema.NgDeveloper:
                    return new AuthorizationSchema("Authorization", 
                        "NG-DEVELOPER Credential={0}, Signature={1}", 
                        "X-NG-Date", 
                        "yyyy-MM-ddTHH:mm:ss", 
                        "X-NG-Product");

                default:
                    throw new ArgumentException("schema");
            }
        }

        /// <summary>
        /// The date header key comes third and the date format fourth, which differs from the
        /// property order, so swapping these arguments would silently put the wrong values in the
        /// headers.
        /// </summary>
        private AuthorizationSchema(string authKey, string schema, string requestDateHeaderKey, String requestDateFormat, string productHeaderKey)
        {
            AuthHeaderKey = authKey;
            Schema = schema;
            RequestDateFormat = requestDateFormat;
            ProductHeaderKey = productHeaderKey;
            RequestDateHeaderKey = requestDateHeaderKey;
        }
    }
}
