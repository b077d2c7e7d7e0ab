/*
 * Keeps one HttpClient at a time, and OpenHttpClient must run before GetAsync or
 * AddDefaultRequestHeaders. Reopening disposes the old client, so headers added earlier are
 * dropped. After CloseHttpClient or Dispose, those calls throw NullReferenceException until the
 * client is reopened.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.Common.Providers
{
    public class HttpClientProvider : IHttpClientProvider, IDisposable
    {
        private HttpClient _client;
        public void OpenHttpClient()
        {
            _client?.Dispose();
            _client = new HttpClient();
        }

        public Task<HttpResponseMessage> GetAsync(string uri)
        {
            return _client.GetAsync(uri);
        }

        public void AddDefaultRequestHeaders(string name, string value)
        {
            _client.DefaultRequestHeaders.Add(name, value);
        }

        public void CloseHttpClient()
        {
            _client?.Dispose();
            _client = null;
        }

        public void Dispose()
        {
            CloseHttpClient();
        }
    }
}
