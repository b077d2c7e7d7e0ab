/*
 * Routes GET, POST and custom requests through one HttpClient kept for the provider's lifetime, so
 * they share its connections and base address until Dispose releases it.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.ServiceManager.Common.Providers
{
    public class HttpProvider : IHttpProvider
    {
        private readonly HttpClient _client = new HttpClient();

        public async Task<HttpResponseMessage> GetAsync(string url)
        {
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronization context.
            return await _client.GetAsync(url).ConfigureAwait(false);
        }

        public async Task<HttpResponseMessage> PostAsync(string url, HttpContent content)
        {
            return await _client.PostAsync(url, content).ConfigureAwait(false);
        }

        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage httpRequestMessage)
        {
            return await _client.SendAsync(httpRequestMessage).ConfigureAwait(false);
        }

        /// <summary>
        /// HttpClient throws if BaseAddress is changed after its first request has been sent, so
        /// set it beforehand.
        /// </summary>
        public void SetBaseAddress(Uri uri)
        {
            _client.BaseAddress = uri;
        }

        public void Dispose()
        {
            _client?.Dispose();
        }
    }
}
