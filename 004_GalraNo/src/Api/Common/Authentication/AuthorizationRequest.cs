/*
 * Mutable input for signing. SignatureProvider reads the URL, method, body, identity and secret
 * fields from it, and AuthorizationProvider fills in RequestDate when it is blank.
 */
namespace GalraNo.Api.Common.Authentication
{
    public class AuthorizationRequest
    {
        public AuthorizationHeaderSchema Schema { get; set; }
        public string RequestDate { get; set; }
        public string ProductId { get; set; }
        public string Url { get; set; }
        public string Method { get; set; }
        public string Body { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string PasswordHash { get; set; }
    }
}
