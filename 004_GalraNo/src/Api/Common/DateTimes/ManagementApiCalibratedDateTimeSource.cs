/*
 * Supplies the reference time for CalibratedDateTimeSource by asking the management API.
 * GetSourceUtcTime builds the datetime/utcnow URL from the configured management API base and
 * parses the JSON body as a DateTime. Any status other than OK throws with the status and URL, and
 * the body is not parsed.
 */
using System;
using System.Net;
using GalraNo.Api.Common.Configuration;
using GalraNo.Api.Common.Utils;
using Newtonsoft.Json;

namespace GalraNo.Api.Common.DateTimes
{
    /// <summary>
    /// A clock calibrated against the management API's datetime/utcnow.
    /// </summary>
    public class ManagementApiCalibratedDateTimeSource : CalibratedDateTimeSource
    {
        private readonly IEnvironmentConfigManager _environmentConfigManager;
        private readonly IHttpProvider _httpProvider;

        public ManagementApiCalibratedDateTimeSource(IEnvironmentConfigManager environmentConfigManager, IHttpProvider httpProvider)
        {
            _environmentConfigManager = environmentConfigManager;
            _httpProvider = httpProvider;
            // Called last, so if calibration calls GetSourceUtcTime right away, both fields it
            // uses are already set.
            StartCalibrating();
        }

        protected override DateTime GetSourceUtcTime()
        {
            string url = UrlUtility.Combine(_environmentConfigManager.MgmtApiUrl, "datetime/utcnow");
            HttpStatusCode status = _httpProvider.GetRequest(url, out string body);
            if (status != HttpStatusCode.OK)
                throw new Exception($"The management API answered {status} for {url}.");

            return JsonConvert.DeserializeObject<DateTime>(body);
        }
    }
}
