/*
 * Carries the signature with the request and every intermediate value built by SignatureProvider,
 * plus a curl command for reproducing the call.
 */
namespace GalraNo.Api.Common.Authentication
{
    public class SignatureResponse
    {
        public AuthorizationRequest Request { get; set; }
        public string CanonicalUri { get; set; }
        public string CanonicalQuery { get; set; }
        public string StringToSign { get; set; }
        public string Signature { get; set; }
        public string BodyMd5 { get; set; }
        public string CurlString { get; set; }
    }
}
