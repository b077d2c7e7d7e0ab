using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.Common.Providers
{
    /// <summary>
    /// HTTP access with an explicit client lifetime: Open and Close bracket the client's use,
    /// headers are added as defaults for later requests, only GET is offered, and the wrapper is
    /// also disposable.
    /// </summary>
    public interface IHttpClientProvider : IDisposable
    {
        void OpenHttpClient();
        Task<HttpResponseMessage> GetAsync(string uri);
        void AddDefaultRequestHeaders(string name, string value);
        void CloseHttpClient();
    }
}
