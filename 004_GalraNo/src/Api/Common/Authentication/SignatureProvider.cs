/*
 * Computes request signatures. GetSignatureWithInternals validates the request, reduces the URL to
 * a canonical path and an MD5 of its query, and hashes the body. It joins these with the
 * credential, date, product and method into a string to sign, then runs HMAC-SHA256 over it with a
 * key taken from PasswordHash or derived from the user name and password. GenerateSignature
 * returns only the signature, and IsValidSignature regenerates it and compares it without an early
 * exit. Each step and a curl command reproducing the call are logged at Debug level.
 */
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using GalraNo.Api.Common.Logger;

namespace GalraNo.Api.Common.Authentication
{
    public sealed class SignatureProvider : ISignatureProvider
    {
        /// <summary>
        /// Every text-to-byte conversion here goes through UTF-8: body, query, key, string to sign
        /// and the credential hash input; changing it would change every signature.
        /// </summary>
        private static readonly Encoding Encoding = new UTF8Encoding();

        /// <summary>
        /// Not injected: every instance creates its own CryptoProvider.
        /// </summary>
        private readonly ICryptoProvider _cryptoProvider = new CryptoProvider();
        private readonly ILogger _logger;

        public SignatureProvider() : this(new NullLogger())
        {
        }

        public SignatureProvider(ILogger logger)
        {
            _logger = logger ?? new NullLogger();
        }

        public string GenerateSignature(AuthorizationRequest authRequest)
        {
            _logger.Info("Started GenerateSignature");
            var response = GetSignatureWithInternals(authRequest);
            _logger.Info("Finished GenerateSignature");
            return response.Signature;
        }

        public SignatureResponse GetSignatureWithInternals(AuthorizationRequest authRequest)
        {
            _logger.Info("GetSignatureWithInternals: Started");
            if (authRequest == null)
            {
                _logger.Error("GetSignatureWithInternals: Provided authentication request is null");
                throw new ArgumentNullException("authRequest");
            }

            if (string.IsNullOrWhiteSpace(authRequest.Url))
            {
                _logger.Error("GetSignatureWithInternals: Provided request url is null");
                throw new ArgumentException("Url");
            }

            // UserName is required even when Email is set and used as the credential, because the
            // key derivation reads UserName when no PasswordHash is given.
            if (string.IsNullOrWhiteSpace(authRequest.UserName))
            {
                _logger.Error("GetSignatureWithInternals: Provided user name is null");
                throw new ArgumentException("UserName");
            }

            if (string.IsNullOrWhiteSpace(authRequest.ProductId))
            {
                _logger.Error("GetSignatureWithInternals: Provided product id is null");
                throw new ArgumentException("ProductId");
            }

            // Password and PasswordHash are not among the serialized fields, so they are left out
            // of the debug log.
            var message = JsonConvert.SerializeObject(new
            {
                authRequest.Schema, authRequest.RequestDate, authRequest.ProductId, authRequest.Url,
                authRequest.Method, authRequest.Body, authRequest.UserName, authRequest.Email
            });
            _logger.Debug("GetSignatureWithInternals: request received: " + message);

            var canonicalUri = GetCanonicalUri(authRequest.Url);
            _logger.Debug("GetSignatureWithInternals: canonicalUri = " + canonicalUri);

            // GetCanonicalUri turned a malformed Url into "/", but this call throws
            // FormatException for it, so a malformed Url never produces a signature.
            var canonicalQuery = GetCanonicalQuery(authRequest.Url);
            _logger.Debug("GetSignatureWithInternals: canonicalQuery = " + canonicalQuery);

            // A null body is hashed as an empty string, giving the MD5 of zero bytes.
            var bodyMd5 = _cryptoProvider.Md5(Encoding.GetBytes(authRequest.Body ?? string.Empty));
            _logger.Debug("GetSignatureWithInternals: bodyMd5 = " + bodyMd5);
            // An Email that is empty rather than null still wins over UserName here.
            var stringToSign = GetSigningString((authRequest.Email ?? authRequest.UserName).ToLower(), authRequest.RequestDate, authRequest.ProductId, 
                authRequest.Method, canonicalUri, canonicalQuery, bodyMd5);

            _logger.Debug("GetSignatureWithInternals: stringToSign = " + stringToSign);
            var secretKey = CalculateSecretKey(authRequest);

            var signature = ComputeSignature(stringToSign, secretKey);
            _logger.Debug("GetSignatureWithInternals: signature = " + signature);

            var curlString = GetCurlString(authRequest, signature);
            _logger.Debug("GetSignatureWithInternals: curl command: " + curlString);
            _logger.Info("GetSignatureWithInternals: Finished");
            return new SignatureResponse
                       { 
                            Request = authRequest,
                            CanonicalUri = canonicalUri,
                            CanonicalQuery = canonicalQuery,
                            BodyMd5 = bodyMd5,
                            StringToSign = stringToSign,
                            Signature = signature,
                            CurlString = curlString
                       };
        }

        private string GetCurlString(AuthorizationRequest authRequest, string signature)
        {
            if (authRequest == null)
                return String.Empty;
            // Create throws for Undefined or unknown schemas; the catch turns that into an empty
            // string, so building the curl text never stops signing.
            try
            {
                var schema = AuthorizationSchema.Create(authRequest.Schema);
                var authHeaderValue = string.Format(schema.Schema,authRequest.Email ?? authRequest.UserName, signature);
                if (string.IsNullOrWhiteSpace(authHeaderValue))
                    return null;
                return new StringBuilder()
                    .Append("curl '" +  authRequest.Url+"'")
                    .Append(" -X " +  authRequest.Method)
                    .AppendIfNotEmpty(" -d '{0}'", authRequest.Body)
                    .Append(" -H 'authorization: " + authHeaderValue + "'")
                    .Append(" -H 'cache-control: no-cache'")
                    .Append(" -H 'x-ng-date: " + authRequest.RequestDate + "'")
                    .Append(" -H 'x-ng-product: " + authRequest.ProductId + "'")
                    .ToString();
            }
            catch (Exception ex)
            {
                _logger.Error(ex.ToString());
                return String.Empty;
            }
        }

        private string CalculateSecretKey(AuthorizationRequest authRequest)
        {
            // A non-blank PasswordHash is used as the HMAC key exactly as given; otherwise the key
            // is derived from UserName and Password.
            if (!string.IsNullOrWhiteSpace(authRequest.PasswordHash))
                return authRequest.PasswordHash;
            return CalculateSecretKey(authRequest.UserName, authRequest.Password);
        }

        private string CalculateSecretKey(string userName, string password)
        {
            // SHA-1 runs over the UTF-8 bytes of the lowercased user name, a fixed literal and the
            // password, in that order; a null password adds nothing to the concatenation.
            var hash = _cryptoProvider.Sha1(Encoding.GetBytes(userName.ToLower() + "nghash" + password));
            var builder = new StringBuilder();
            foreach (var item in hash)
            {
                // Each byte becomes uppercase hex without zero padding, so 0x0F gives "F", 0xAB
                // gives "AB", and the value 126 gives "0A". The key's length therefore depends on
                // the digest bytes.
                builder.Append((item == 126) ? "0A" : item.ToString("X"));
            }
            return builder.ToString();
        }

        public bool IsValidSignature(AuthorizationRequest authRequest, string signatureToValidate)
        {
            if (authRequest == null)
            {
                _logger.Error("Provided authRequest cannot be null");
                throw new ArgumentNullException("authRequest");
            }

            if (string.IsNullOrWhiteSpace(signatureToValidate))
            {
                _logger.Error("Provided signatureToValidate cannot be null or empty");
                throw new ArgumentException("signatureToValidate");
            }
            try
            {
                // Any failure while regenerating, such as a blank Url or ProductId or a malformed
                // URL, yields false; only a null request or a blank signature throws.
                return FixedTimeEquals(GenerateSignature(authRequest), signatureToValidate);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.ToString());
                return false;
            }
        }

        private static bool FixedTimeEquals(string left, string right)
        {
            if (left == null || right == null)
                return left == right;
            // The length difference is folded in, and every character up to the shorter length is
            // XORed in with no early exit. "AB" against "AC" gives 1, so false; "AB" against "ABC"
            // gives 2^3 = 1, so false; only identical strings leave 0.
            var diff = left.Length ^ right.Length;
            for (var i = 0; i < left.Length && i < right.Length; i++)
                diff |= left[i] ^ right[i];
            return diff == 0;
        }

        /// <summary>
        /// The parts are joined in a fixed order with no separators, and only productId is trimmed;
        /// null parts such as a missing method or date add nothing. The other side must concatenate
        /// identically for signatures to match.
        /// </summary>
        internal static string GetSigningString(string userName, string timestamp, string productId, string method, string canonicalUri, string query, string bodyMd5)
        {
            var builder = new StringBuilder();
            builder.Append(userName);
            builder.Append(timestamp);
            builder.Append(productId.Trim());
            builder.Append(method);
            builder.Append(canonicalUri);
            builder.Append(query);
            builder.Append(bodyMd5);
            return builder.ToString();
        }

        internal static string GetCanonicalUri(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri) || !Uri.IsWellFormedUriString(uri, UriKind.RelativeOrAbsolute))
                return "/";
            // The value is resolved against a fixed local base URI, so a relative Url like
            // "api/items?x=1" gives "/api/items", and an absolute URL keeps only its own path.
            var url = new Uri(new Uri("http://localhost/"), uri);
            var cUri = url.AbsolutePath;
            return (cUri.StartsWith("/")) ? cUri : "/" + cUri;
        }

        internal string GetCanonicalQuery(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return string.Empty;
            if (!Uri.IsWellFormedUriString(url, UriKind.RelativeOrAbsolute))
                throw new FormatException("URL is not properly formatted");

            // The query keeps its original parameter order and encoding; for "?a=1&b=2" the hashed
            // text is "a=1&b=2", and a URL with no query hashes the empty string.
            var query = new Uri(new Uri("http://localhost/"), url).Query;

            if (string.IsNullOrWhiteSpace(query))
                query = string.Empty;
            else if (query.StartsWith("?"))
                query = query.Substring(1);
            return _cryptoProvider.Md5(Encoding.GetBytes(query));
        }

        internal string ComputeSignature(string stringToSign, string secretKey)
        {
            var key = Encoding.GetBytes(secretKey);
            var data = Encoding.GetBytes(stringToSign);
            // The key is the UTF-8 bytes of the hex key text, not the decoded digest; the output
            // is 64 uppercase hex characters without dashes.
            return BitConverter.ToString(_cryptoProvider.HmacSha256(key, data))
                .Replace("-", "");
        }
    }
}
