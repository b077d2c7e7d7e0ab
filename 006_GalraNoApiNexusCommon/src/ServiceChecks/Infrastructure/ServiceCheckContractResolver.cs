/*
 * Decides which members of a service check are serialized as its settings. A member is kept only
 * if it is a writable property whose name matches no public instance property of IServiceCheck, so
 * the interface's own state stays out of the captured defaults.
 */
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure
{
    public class ServiceCheckContractResolver : DefaultContractResolver
    {
        private readonly System.Collections.Generic.List<PropertyInfo> _serviceCheckProperties;

        public ServiceCheckContractResolver()
        {
            _serviceCheckProperties = typeof(IServiceCheck).GetProperties(BindingFlags.Instance | BindingFlags.Public).ToList();
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            // Matching is by name alone, so any property sharing a name with an interface property
            // is skipped, even when its type differs.
            if (_serviceCheckProperties.Any(p => p.Name == member.Name))
            {
                property.Ignored = true;
            }
            else if (member.MemberType != MemberTypes.Property)
            {
                property.Ignored = true;
            }
            else if (!property.Writable)
            {
                property.Ignored = true;
            }

            return property;
        }
    }
}
