using System.Net.Http;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.ServiceManager.Manager
{
    public interface ICloudRequestManager
    {
        /// <summary>
        /// Gets the response from cloud authorization
        /// </summary>
        /// <param name="url">The url of the cloud route</param>
        /// <param name="siteId">Unique site identifier</param>
        /// <param name="method">HTTP request method, ex: GET, PUT, POST</param>
        public Task<HttpResponseMessage> GetCloudAuthorizationResponse(string url, HttpMethod method, string siteId);
    }
}
