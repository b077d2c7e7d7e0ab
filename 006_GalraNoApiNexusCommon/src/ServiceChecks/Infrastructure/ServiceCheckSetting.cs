/*
 * Holds one check's settings as read from JSON, and gives them value equality. Name comes from the
 * JSON property key rather than the body. The DefaultValue attributes supply 600, enabled, start
 * immediately and error-state notification when the serializer populates defaults. Equality
 * ignores the case of the name and of parameter keys, and compares parameter values with
 * object.Equals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure
{
    public class ServiceCheckSetting : IEquatable<ServiceCheckSetting>
    {
        [JsonIgnore]
        public string Name { get; set; }
        [DefaultValue(600)]
        public int Interval { get; set; }
        [DefaultValue(true)]
        public bool Enabled { get; set; }
        [DefaultValue(true)]
        public bool StartImmediately { get; set; }
        [DefaultValue(State.Error)]
        public State NotificationState { get; set; }
        public Dictionary<string, object> Parameters { get; set; }

        public bool Equals(ServiceCheckSetting other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            return string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase) && Interval == other.Interval && Enabled == other.Enabled && StartImmediately == other.StartImmediately && NotificationState == other.NotificationState && EqualParameters(Parameters, other.Parameters);
        }
        public override bool Equals(object obj)
        {
            var setting = obj as ServiceCheckSetting;
            return setting != null && Equals(setting);
        }
        /// <summary>
        /// The hash follows the equality rules: the name is hashed ignoring case, and parameters
        /// are hashed in lowercased key order with lowercased keys, so key order and key case don't
        /// change it.
        /// </summary>
        public override int GetHashCode()
        {
            // ReSharper disable once NonReadonlyFieldInGetHashCode
            var hashCode = (Name != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(Name) : 0);
            // Multiplying by 397 before each XOR makes field order matter; the arithmetic wraps on
            // overflow in C#'s default unchecked context.
            hashCode = (hashCode * 397) ^ Interval;
            hashCode = (hashCode * 397) ^ Enabled.GetHashCode();
            hashCode = (hashCode * 397) ^ StartImmediately.GetHashCode();
            hashCode = (hashCode * 397) ^ (int)NotificationState;
            if (Parameters != null)
            {
                foreach (var parameter in Parameters.OrderBy(i => i.Key.ToLower()))
                {
                    hashCode = (hashCode * 397) ^ parameter.Key.ToLower().GetHashCode();
                    hashCode = (hashCode * 397) ^ (parameter.Value?.GetHashCode() ?? 0);
                }
            }
            return hashCode;
        }

        public static bool operator ==(ServiceCheckSetting obj1, ServiceCheckSetting obj2)
        {
            return ReferenceEquals(obj1, null) ? ReferenceEquals(obj2, null) : obj1.Equals(obj2);
        }

        public static bool operator !=(ServiceCheckSetting obj1, ServiceCheckSetting obj2)
        {
            // Static object.Equals returns true for the same reference and false when exactly one
            // side is null; otherwise it calls the override.
            return !Equals(obj1, obj2);
        }

        private static bool EqualParameters(Dictionary<string, object> parameters1, Dictionary<string, object> parameters2)
        {
            // Two null maps are equal, while a null map never equals a non-null one.
            if (parameters1 == null || parameters2 == null)
                return parameters1 == null && parameters2 == null;

            if (parameters1.Count != parameters2.Count)
                return false;

            // A map holding keys that differ only in case makes ToDictionary throw here.
            var caseInsensitiveParameters = parameters1.ToDictionary(x => x.Key, x => x.Value, StringComparer.OrdinalIgnoreCase);
            var caseInsensitiveOtherParameters = parameters2.ToDictionary(x => x.Key, x => x.Value, StringComparer.OrdinalIgnoreCase);

            // Because the counts already match, finding every key of the first map in the second
            // means both maps have the same key set.
            return caseInsensitiveParameters.Keys.All(key => caseInsensitiveOtherParameters.ContainsKey(key))
                && caseInsensitiveParameters.All(x => Equals(caseInsensitiveOtherParameters[x.Key], caseInsensitiveParameters[x.Key]));
        }
    }
}
