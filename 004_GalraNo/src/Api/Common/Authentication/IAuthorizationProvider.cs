/*
 * Contract that turns an AuthorizationRequest into HTTP header name/value pairs.
 */
using System.Collections.Generic;

namespace GalraNo.Api.Common.Authentication
{
    public interface IAuthorizationProvider
    {
        Dictionary<string, string> GenerateAuthHeaders(AuthorizationRequest request);
    }
}
