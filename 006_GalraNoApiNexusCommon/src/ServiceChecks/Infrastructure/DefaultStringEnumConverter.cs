/*
 * Converts JSON strings to enum values of T like the base string enum converter, but returns a
 * fixed default instead of failing when the base read throws a serialization error.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure
{
    public class DefaultStringEnumConverter<T> : StringEnumConverter where T : struct, IConvertible
    {
        private readonly T _defaultValue;
        private readonly bool _overrideDefault;

        public DefaultStringEnumConverter(T defaultValue, bool overrideDefault)
        {
            _defaultValue = defaultValue;
            _overrideDefault = overrideDefault;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                object parsed = base.ReadJson(reader, objectType, existingValue, serializer);
                // This applies only with overriding on. For example, a parsed zero value, or a
                // number with no named member, is replaced by the default.
                if ((Equals(parsed, default(T)) || !Enum.IsDefined(typeof(T), parsed)) && _overrideDefault)
                {
                    return _defaultValue;
                }
                return parsed;
            }
            catch (JsonSerializationException)
            {
                return _defaultValue;
            }
        }
    }
}
