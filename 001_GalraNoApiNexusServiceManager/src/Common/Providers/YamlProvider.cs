/*
 * Reads the whole file at path as text and deserializes it into T with a default YamlDotNet
 * deserializer.
 */
using System.IO;
using YamlDotNet.Serialization;

namespace GalraNo.Api.Nexus.ServiceManager.Common.Providers
{
    public class YamlProvider : IYamlProvider
    {
        public T Load<T>(string path)
        {
            return new DeserializerBuilder().Build().Deserialize<T>(File.ReadAllText(path));
        }
    }
}
