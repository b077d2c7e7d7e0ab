/*
 * Sends a blocking HTTP GET with a new HttpClient per call and returns the status code, putting
 * the body in value only for 200 OK.
 */
using GalraNo.Api.Common.Configuration;
using System;
using System.Net;
using System.Net.Http;

namespace GalraNo.Api.Common.Utils
{
    public class HttpProvider : IHttpProvider
    {        
        /// <summary>
        /// Returns the HttpStatusCode of the request 
        /// </summary>
        /// <param name="url"></param>
        /// <param name="value"></param>
        /// <returns>The type representing the HTTP status codes.</returns>        
        public HttpStatusCode GetRequest(string url, out string value)
        {
            using var client = new HttpClient();
            // Blocking on Result wraps network failures in AggregateException; any status other
            // than OK leaves value null but still returns the code.
            using var response = client.GetAsync(url)?.Result;
            if(response == null)
            {
                throw new Exception("Null response from http get request.");
            }
            value = response.StatusCode == HttpStatusCode.OK ? response.Content?.ReadAsStringAsync().Result : null;                                    
            return response.StatusCode;
        }
    }                                                                           
}
