using System.Net.Http;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.ServiceManager.Common.Providers
{
    /// <summary>
    /// This interface serves as a wrapper for the System.Net.Http.HttpClient class
    /// It provides abstraction over HTTP operations for better testability.
    /// </summary>
    public interface IHttpProvider
    {
        /// <summary>
        /// Exists so that HTTP calls can be replaced in tests. SetBaseAddress affects later
        /// relative URLs.
        /// </summary>
        Task<HttpResponseMessage> GetAsync(string url);
        Task<HttpResponseMessage> PostAsync(string url, HttpContent content);
        void SetBaseAddress(System.Uri uri);
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage httpRequestMessage);
    }
}
