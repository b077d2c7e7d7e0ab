using System.Linq;
using System.Reflection;

namespace GalraNo.Api.Nexus.ServiceManager.Common
{
    public class PropertyTrimmer : IPropertyTrimmer
    {
        public T Trimmer<T>(T value)
        {
            if (value != null)
            {
                // GetType() reads the runtime type, so string properties declared on derived types
                // are trimmed too; read-only ones are left as they are.
                var stringProperties = value.GetType().GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite);
                foreach (PropertyInfo stringProperty in stringProperties)
                {
                    string stringValue = (string?)stringProperty.GetValue(value, null);
                    // Null values stay null; the object is changed in place and returned.
                    stringProperty.SetValue(value, stringValue?.Trim(), null);
                }
            }
            return value;
        }
    }
}
