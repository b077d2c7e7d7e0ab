/*
 * Reads and writes the settings list as one JSON object keyed by check name. A property value may
 * be an object for one setting, an array for one setting per element (all with that name), or
 * null, which yields a setting built from defaults. A property that fails to parse is logged and
 * skipped without stopping the rest. Writing groups the settings by name back into the same shape
 * and leaves out values equal to their defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GalraNo.Api.Common.Logger;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure
{
    public class ServiceCheckSettingList : List<ServiceCheckSetting>
    {
    }

    public class ServiceCheckSettingListConverter : JsonConverter
    {
        /// <summary>
        /// An empty object, used to populate a setting from defaults alone.
        /// </summary>
        private static readonly JObject _defaultConfig = JObject.Parse("{}");

        private readonly ILogger _logger;

        /// <summary>
        /// Without a logger, parse errors are skipped silently.
        /// </summary>
        public ServiceCheckSettingListConverter()
        {
        }

        public ServiceCheckSettingListConverter(ILogger logger)
        {
            _logger = logger;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ServiceCheckSettingList);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jsonObject = JObject.Load(reader);
            var settings = new ServiceCheckSettingList();

            foreach (var jsonProperty in jsonObject)
            {
                try
                {
                    // Strings, numbers and other scalar values are rejected, and the catch below
                    // turns that into a skipped entry.
                    if (!(jsonProperty.Value.Type == JTokenType.Array || jsonProperty.Value.Type == JTokenType.Null || jsonProperty.Value.Type == JTokenType.Object))
                        throw new JsonSerializationException("Invalid service config JSON.");

                    // An empty array is not treated as a list and falls through to the
                    // single-setting branch below.
                    if (jsonProperty.Value is JArray jarray && jarray.Count != 0)
                    {
                        foreach (var child in jarray)
                        {
                            // Name is JsonIgnore'd, so it has to be set from the property key
                            // before Populate runs.
                            var setting = new ServiceCheckSetting { Name = jsonProperty.Key };
                            serializer.Populate(child.CreateReader(), setting);
                            settings.Add(setting);
                        }
                    }
                    else
                    {
                        var setting = new ServiceCheckSetting { Name = jsonProperty.Key };
                        // A null value is filled with the defaults.
                        if (jsonProperty.Value.Type == JTokenType.Null)
                        {
                            serializer.Populate(_defaultConfig.CreateReader(), setting);
                        }
                        else
                        {
                            serializer.Populate(jsonProperty.Value.CreateReader(), setting);
                        }
                        settings.Add(setting);
                    }
                }
                catch (Exception exception)
                {
                    // Invalid settings are skipped.
                    if (_logger != null)
                    {
                        _logger.Error($"Error parsing {jsonProperty.Key} service check. Skipping...");
                        _logger.Error(exception);
                    }
                }
            }

            return settings;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Any value that is not a settings list is written as a plain token, without using the
            // passed serializer.
            if (!(value is ServiceCheckSettingList))
            {
                var valueToken = JToken.FromObject(value);
                valueToken.WriteTo(writer);
                return;
            }

            ServiceCheckSettingList settings = (ServiceCheckSettingList)value;

            var mapNameToSettings = new Dictionary<string, object>();
            // Settings sharing a name, such as two read from one array, are written back as one
            // array.
            foreach (var group in settings.GroupBy(setting => setting.Name))
                mapNameToSettings.Add(group.Key, group.Count() == 1 ? (object)group.First() : group.ToList());

            // This sets the option on the serializer that was passed in, so any later use of that
            // same serializer also skips default values.
            serializer.DefaultValueHandling = DefaultValueHandling.Ignore;
            var settingsToken = JToken.FromObject(mapNameToSettings, serializer);
            settingsToken.WriteTo(writer);
        }
    }
}
