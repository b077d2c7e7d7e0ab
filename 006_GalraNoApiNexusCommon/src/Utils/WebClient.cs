/*
 * Downloads a URL to a local file through a single HttpClient that the instance creates on
 * construction and releases in Dispose. Both download methods follow one path: send the request,
 * stop on a non-success status, then stream the response body into a newly created file.
 */
using GalraNo.Api.Nexus.Common.Models;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace GalraNo.Api.Nexus.Common.Utils
{
    public class WebClient : IDisposable
    {
        #region Construct

        public WebClient()
        {
            m_HttpClient = new HttpClient();
        }

        #endregion Construct

        #region Methods

        /// <summary>
        /// Awaits DownloadFileAsync, so it behaves the same way and raises the same exceptions.
        /// </summary>
        public async Task DownloadFile(string address, string filename)
        {
            await DownloadFileAsync(address, filename).ConfigureAwait(false);
        }

        public async Task DownloadFileAsync(string address, string filename)
        {
            using var response = await m_HttpClient.GetAsync(address).ConfigureAwait(false);
            // A non-success status throws here, before the target file is created.
            response.EnsureSuccessStatusCode();
            await using var content = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            // File.Create overwrites any existing file at this path.
            await using var file = System.IO.File.Create(filename);

            await content.CopyToAsync(file).ConfigureAwait(false);
        }

        #endregion Methods

        #region Dispose

        protected virtual void Dispose(bool disposing)
        {
            // This flag makes a second Dispose call do nothing.
            if (!m_DisposedValue)
            {
                if (disposing)
                {
                    // dispose here
                    m_HttpClient?.Dispose();
                    m_HttpClient = null;
                }

                m_DisposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion Dispose

        #region Pirvate Properties

        private bool m_DisposedValue = false;

        private HttpClient m_HttpClient = null;

        #endregion Pirvate Properties
    }
}
