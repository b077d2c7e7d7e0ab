using System.Collections.Generic;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    public interface ICloudAuthorizationSigGeneratorEngine
    {
        /// <summary>
        /// Generates auth headers for GalraNoEHR Cloud request
        /// </summary>
        /// <param name="url">The url of the cloud route</param>
        /// <param name="method">HttpMethod</param>
        /// <returns>auth headers</returns>
        public Dictionary<string, string> GenerateAuthHeaders(string url, string method, string siteId);
    }
}
