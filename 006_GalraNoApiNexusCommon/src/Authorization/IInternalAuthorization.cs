/*
 * Builds the headers that sign an internal call from its URL, method, body, product and
 * credentials.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace GalraNo.Api.Nexus.Common.Authorization
{
    public interface IInternalAuthorization
    {
        Dictionary<string, string> GenerateInternalAuthHeaders(string url, string consumerId, string secret, string body, string productName, HttpMethod method);
    }
}
