/*
 * Keeps one shared settings object per settings type and instance name, and saves the ones callers
 * store. Every key goes through SettingsTypeGenerator, so an interface and its class map to the
 * same generated IXmlSerializable type. Objects made by GetOrCreateSetting stay in memory until
 * StoreSettingInstance moves them into the stored set. That set is the only one SaveSettings
 * writes and Load refills, and one lock guards both dictionaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using StructureMap;

namespace GalraNo.Api.Nexus.ServiceManager.IoC
{
    /// <summary>
    /// Keeps one settings object per settings type and instance name ("" is the global instance),
    /// so every caller gets the same object. Objects become stored through StoreSettingInstance, and
    /// SaveSettings writes the stored ones to an XML file under ProgramData, which outlives the
    /// program's own folder.
    /// </summary>
    public class SettingsFactory : ISettingsFactory
    {
        private readonly string _settingsFilePath;
        private readonly object _lock = new object();
        /// <summary>
        /// Holds the objects that SaveSettings writes, whether they came from Load or from
        /// StoreSettingInstance. Each is an instance of the generated type, which the
        /// IXmlSerializable cast in SaveSettings relies on.
        /// </summary>
        private readonly Dictionary<(Type Type, string Instance), object> _stored = new Dictionary<(Type, string), object>();
        private readonly Dictionary<(Type Type, string Instance), object> _created = new Dictionary<(Type, string), object>();

        /// <summary>
        /// Marks this constructor as the one StructureMap uses, since the class has two public
        /// constructors.
        /// </summary>
        [DefaultConstructor]
        public SettingsFactory()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GalraNo", "ServiceManager", "Settings.xml"))
        {
        }

        public SettingsFactory(string settingsFilePath)
        {
            _settingsFilePath = settingsFilePath;
            // A file edited after construction is not seen, and a malformed file makes
            // construction fail.
            Load();
        }

        public T GetOrCreateSetting<T>(string instanceName = null)
        {
            // A null name becomes the global "" instance, and a type that isn't a settings type
            // throws here.
            var key = (SettingsTypeGenerator.GetSettingType(typeof(T)), instanceName ?? string.Empty);
            lock (_lock)
            {
                if (!_stored.TryGetValue(key, out var setting) && !_created.TryGetValue(key, out setting))
                {
                    setting = Activator.CreateInstance(key.Item1);
                    _created[key] = setting;
                }

                return (T)setting;
            }
        }

        public T StoreSettingInstance<T>(T setting, string instanceName = null)
        {
            var type = SettingsTypeGenerator.GetSettingType(typeof(T));
            lock (_lock)
            {
                var currentInstance = _stored.Concat(_created).Where(x => ReferenceEquals(x.Value, setting)).Select(x => x.Key.Instance).FirstOrDefault();
                // An explicit name wins, then the object's current name. Example: an object got by
                // GetOrCreateSetting("A") and stored with no name stays under "A" as it is, but
                // stored as "B" it is copied. An object not held here has a null current name,
                // which equals no name, so it is copied too.
                var instance = instanceName ?? currentInstance ?? string.Empty;

                // An object of another class, or one kept under another instance, is stored as a
                // copy, so that no two instances share an object.
                object stored = setting;
                if (setting.GetType() != type || currentInstance != instance)
                    stored = Copy(setting, type);

                // Dropping the created entry makes GetOrCreateSetting return the stored object
                // from now on.
                _created.Remove((type, instance));
                _stored[(type, instance)] = stored;
                return (T)stored;
            }
        }

        public void SaveSettings()
        {
            lock (_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_settingsFilePath));
                using (var writer = XmlWriter.Create(_settingsFilePath, new XmlWriterSettings { Indent = true }))
                {
                    writer.WriteStartElement("Settings");
                    foreach (var entry in _stored)
                    {
                        writer.WriteStartElement(entry.Key.Type.Name);
                        writer.WriteAttributeString("Instance", entry.Key.Instance);
                        ((IXmlSerializable)entry.Value).WriteXml(writer);
                        // Writes an explicit end tag even for a setting with no content, because
                        // Load skips elements written as <X/>.
                        writer.WriteFullEndElement();
                    }
                    writer.WriteEndElement();
                }
            }
        }

        private void Load()
        {
            if (!File.Exists(_settingsFilePath))
                return;

            using (var reader = XmlReader.Create(_settingsFilePath, new XmlReaderSettings { IgnoreWhitespace = true, IgnoreComments = true }))
            {
                if (reader.MoveToContent() != XmlNodeType.Element || reader.IsEmptyElement)
                    return;

                reader.ReadStartElement();
                while (reader.NodeType == XmlNodeType.Element)
                {
                    // Unknown element names give null and are skipped, so their entries disappear
                    // from the file on the next save.
                    var type = SettingsTypeGenerator.GetSettingType(reader.LocalName);
                    if (type == null || reader.IsEmptyElement)
                    {
                        reader.Skip();
                        continue;
                    }

                    var instance = reader.GetAttribute("Instance") ?? string.Empty;
                    var setting = (IXmlSerializable)Activator.CreateInstance(type);
                    setting.ReadXml(reader);
                    // Expects ReadXml to stop on the setting's end tag. A later element with the
                    // same type and instance replaces the earlier one.
                    reader.ReadEndElement();
                    _stored[(type, instance)] = setting;
                }
            }
        }

        private static object Copy(object setting, Type type)
        {
            var copy = Activator.CreateInstance(type);
            // Copies each writable property of the generated type from the same-named readable
            // property of the source. Properties the source lacks keep their defaults.
            foreach (var property in type.GetProperties().Where(p => p.CanWrite))
            {
                var source = setting.GetType().GetProperty(property.Name);
                if (source != null && source.CanRead)
                    property.SetValue(copy, source.GetValue(setting));
            }

            return copy;
        }
    }
}
