/*
 * Reads and writes a settings object's public instance properties as XML child elements named
 * after each property. Writing converts primitives, strings and Guids with Convert.ToString. Other
 * IConvertible types, including enums, use ChangeType, and SecureStrings become Base64 of
 * SecureStringHelper's encrypted bytes. Reading expects a wrapper element named after the settings
 * type and maps each child back by property name. Enums are written and parsed by name.
 */
using System;
using System.Reflection;
using System.Security;
using System.Xml;
using GalraNo.Api.Nexus.Installer.SecurityHelper.Core.Security;
using System.Xml.Serialization;

namespace GalraNo.Api.Nexus.ServiceManager.Helpers;

public class SettingsXmlSerializer
{
    /// <summary>
    /// Writes only child elements; no wrapper is written here. Null values are skipped, as are
    /// property types outside the branches below.
    /// </summary>
    public static void SerializeSettings(XmlWriter writer, IXmlSerializable settings)
    {
        var settingsType = settings.GetType();
        var convertibleType = typeof(IConvertible);

        var properties = settingsType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
        foreach (var property in properties)
        {
            var propertyType = property.PropertyType;
            var value = property.GetValue(settings);

            if (value == null) continue;

            string strValue = null;

            if (propertyType.IsPrimitive || propertyType == typeof(string) || property.PropertyType == typeof(Guid))
                strValue = Convert.ToString(value);
            else if (propertyType == typeof(SecureString))
                strValue = Convert.ToBase64String(SecureStringHelper.GetEncryptedData((SecureString)value));
            else if (convertibleType.IsAssignableFrom(propertyType))
                strValue = (string)Convert.ChangeType(value, typeof(string));

            if (strValue != null)
                writer.WriteElementString(property.Name, strValue);
        }
    }

    public static void DeserializeSettings(XmlReader reader, IXmlSerializable settings)
    {
        var settingsType = settings.GetType();
        var convertibleType = typeof(IConvertible);

        // If the reader is not on an element named after the settings type, nothing is read and
        // every property keeps its current value.
        if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == settingsType.Name)
        {
            // Read steps past the start tag. Each ReadElementContentAsString consumes one whole
            // element, so unknown names are skipped. The loop stops at the first non-element node,
            // such as the closing tag.
            reader.Read();

            while (reader.NodeType == XmlNodeType.Element)
            {
                var name = reader.LocalName;
                var property = settingsType.GetProperty(name);
                var strValue = reader.ReadElementContentAsString();

                // Empty or whitespace content leaves the property unchanged.
                if (property != null && !string.IsNullOrWhiteSpace(strValue))
                {
                    var propertyType = property.PropertyType;
                    object value = null;

                    // If parsing or SetValue throws, the finally block disposes any freshly
                    // created SecureString before the exception leaves the method.
                    try
                    {
                        // Enums are parsed from their written name; other convertible value types go
                        // through Convert.ChangeType. A value that fails to parse throws out of the
                        // method.
                        if (propertyType.IsEnum)
                            value = Enum.Parse(propertyType, strValue);
                        else if (propertyType.IsPrimitive || propertyType.IsValueType && convertibleType.IsAssignableFrom(propertyType))
                            value = Convert.ChangeType(strValue, propertyType);
                        else if (propertyType == typeof(string))
                            value = strValue;
                        else if (propertyType == typeof(Guid))
                            value = Guid.Parse(strValue);
                        else if (propertyType == typeof(SecureString))
                            value = SecureStringHelper.GetSecureString(Convert.FromBase64String(strValue));

                        if (value != null)
                        {
                            property.SetValue(settings, value);
                            // The setting now holds the value, so it is not disposed below.
                            value = null;
                        }
                    }
                    finally
                    {
                        (value as SecureString)?.Dispose();
                    }
                }
            }
        }
    }
}
