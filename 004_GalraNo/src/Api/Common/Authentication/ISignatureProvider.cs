/*
 * Contract for producing a request signature, checking one, and returning the intermediate values
 * used to build it.
 */
namespace GalraNo.Api.Common.Authentication
{
    public interface ISignatureProvider
    {
        string GenerateSignature(AuthorizationRequest authRequest);
        bool IsValidSignature(AuthorizationRequest authRequest, string signatureToValidate);
        SignatureResponse GetSignatureWithInternals(AuthorizationRequest authRequest);
    }
}
