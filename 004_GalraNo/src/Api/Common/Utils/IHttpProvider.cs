/*
 * Issues a request to a URL and returns its HTTP status, with a string result through an out
 * parameter.
 */
using System.Net;

namespace GalraNo.Api.Common.Utils
{
    public interface IHttpProvider
    {
        HttpStatusCode GetRequest(string url, out string value);
    }
}
