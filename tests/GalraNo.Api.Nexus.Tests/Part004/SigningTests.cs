/*
 * Covers request signing. AuthorizationProvider gets a signature from SignatureProvider and builds
 * the Authorization, X-NG-Date and X-NG-Product headers, and IsValidSignature checks a signature
 * against a request. Request() returns a new, valid request on each call, so tests can change it
 * freely. The tests show that the signature covers body, query, path, method, date and password.
 * They also show that the credential falls back to the user name when there is no email, and that
 * a request missing a required part is refused with an ArgumentException.
 */
using GalraNo.Api.Common.Authentication;
using Xunit;

namespace GalraNo.Api.Nexus.Tests.Part004
{
    public class SigningTests
    {
        private static AuthorizationRequest Request() => new AuthorizationRequest
        {
            Schema = AuthorizationHeaderSchema.GalranoCldApiV2,
            ProductId = "ApiSuite",
            Url = "http://localhost:81/mgmt/api/sites/activate?id=42",
            Method = "POST",
            Body = "{\"siteId\":42}",
            UserName = "Installer",
            Password = "S3cret!",
            Email = "Installer@example.com"
        };

        [Fact]
        public void SignsARequestAndValidatesItsSignature()
        {
            var signer = new SignatureProvider();
            var request = Request();

            // Request() sets no date, yet the X-NG-Date header equals request.RequestDate
            // afterwards, so GenerateAuthHeaders writes the date onto the request.
            var headers = new AuthorizationProvider(signer).GenerateAuthHeaders(request);

            // The credential is the email when one is given.
            const string prefix = "GALRANO-CLD-API-V2 Credential=Installer@example.com, Signature=";
            Assert.StartsWith(prefix, headers["Authorization"]);
            Assert.Equal(request.RequestDate, headers["X-NG-Date"]);
            Assert.Equal("ApiSuite", headers["X-NG-Product"]);
            Assert.True(signer.IsValidSignature(request, headers["Authorization"].Substring(prefix.Length)));
        }

        [Theory]
        [InlineData("Body")]
        [InlineData("Query")]
        [InlineData("Path")]
        [InlineData("Method")]
        [InlineData("Date")]
        [InlineData("Password")]
        public void ASignatureFailsWhenAnyPartOfTheRequestChanges(string part)
        {
            var signer = new SignatureProvider();
            var request = Request();
            // A fixed date is set so that, for the Date row, a one-second change is the only
            // difference from the signed request.
            request.RequestDate = "2024-01-02T03:04:05Z";
            var signature = signer.GenerateSignature(request);

            switch (part)
            {
                case "Body": request.Body = "{\"siteId\":43}"; break;
                case "Query": request.Url = "http://localhost:81/mgmt/api/sites/activate?id=43"; break;
                case "Path": request.Url = "http://localhost:81/mgmt/api/sites/deactivate?id=42"; break;
                case "Method": request.Method = "PUT"; break;
                case "Date": request.RequestDate = "2024-01-02T03:04:06Z"; break;
                case "Password": request.Password = "guess"; break;
            }

            // Each row alters exactly one part, so the failure is due to that part alone.
            Assert.False(signer.IsValidSignature(request, signature));
        }

        [Fact]
        public void ARequestWithAUserNameButNoEmailIsSignedForTheUserName()
        {
            var signer = new SignatureProvider();
            var request = Request();
            request.RequestDate = "2024-01-02T03:04:05Z";
            // The signature is made with the user name in the email field, then checked with no
            // email; it still validates, so the user name stands in for a missing email.
            request.Email = request.UserName;
            var signature = signer.GenerateSignature(request);

            request.Email = null;
            Assert.True(signer.IsValidSignature(request, signature));
            // The header matches the signature made with the preset date, so GenerateAuthHeaders
            // keeps a RequestDate that is already set.
            Assert.Equal("GALRANO-CLD-API-V2 Credential=Installer, Signature=" + signature, new AuthorizationProvider(signer).GenerateAuthHeaders(request)["Authorization"]);
        }

        /// <summary>
        /// A whitespace user name, a null product id, an empty URL and an Undefined schema are each
        /// refused; ThrowsAny also accepts subclasses such as ArgumentNullException.
        /// </summary>
        [Theory]
        [InlineData("UserName")]
        [InlineData("ProductId")]
        [InlineData("Url")]
        [InlineData("Schema")]
        public void ARequestWithoutItsRequiredPartsIsNotSigned(string part)
        {
            var request = Request();
            switch (part)
            {
                case "UserName": request.UserName = " "; break;
                case "ProductId": request.ProductId = null; break;
                case "Url": request.Url = ""; break;
                case "Schema": request.Schema = AuthorizationHeaderSchema.Undefined; break;
            }

            Assert.ThrowsAny<ArgumentException>(() => new AuthorizationProvider(new SignatureProvider()).GenerateAuthHeaders(request));
        }
    }
}
