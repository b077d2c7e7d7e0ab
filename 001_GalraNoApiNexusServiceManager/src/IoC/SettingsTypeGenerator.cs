/*
 * Builds at run time, on first use, an IXmlSerializable subclass of each concrete settings class
 * that has a matching I-prefixed interface in the settings namespace. Both GetSettingType
 * overloads call GenerateSettingTypes first, then read the same interface-and-class map under one
 * lock. The generated ReadXml and WriteXml only pass the reader or writer, and the object itself,
 * on to SettingsXmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using GalraNo.Api.Nexus.ServiceManager.Helpers;
using GalraNo.Api.Nexus.ServiceManager.Settings;

namespace GalraNo.Api.Nexus.ServiceManager.IoC
{
    /// <summary>
    /// Makes, for each settings interface in Settings with a class of the same name without the
    /// leading I, a type derived from that class that implements IXmlSerializable through
    /// SettingsXmlSerializer. The generated type has the class's name, which names its XML element.
    /// </summary>
    public static class SettingsTypeGenerator
    {
        private static readonly object s_Lock = new object();
        /// <summary>
        /// Maps each settings interface and its class to the one generated type, so either can name
        /// a setting.
        /// </summary>
        private static readonly Dictionary<Type, Type> s_SettingTypes = new Dictionary<Type, Type>();

        public static void GenerateSettingTypes()
        {
            lock (s_Lock)
            {
                // A filled map means generation already ran. The lock makes racing first callers
                // wait rather than build twice.
                if (s_SettingTypes.Count > 0)
                    return;

                // A run-only dynamic assembly, so the types live in memory and are never written
                // to disk.
                var module = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("ServiceManagerSettingTypes"), AssemblyBuilderAccess.Run)
                    .DefineDynamicModule("ServiceManagerSettingTypes");
                var settingsNamespace = typeof(IInstalledSettings).Namespace;

                Type[] types;
                try
                {
                    types = typeof(IInstalledSettings).Assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // Types whose dependencies are absent (WPF where it isn't installed) are no settings.
                    types = ex.Types.Where(t => t != null).ToArray();
                }

                foreach (var settingInterface in types.Where(t => t.IsInterface && t.Namespace == settingsNamespace))
                {
                    // Drops the first character of the interface name, so IInstalledSettings looks
                    // for InstalledSettings in the same namespace and assembly.
                    var settingClass = settingInterface.Assembly.GetType(settingsNamespace + "." + settingInterface.Name.Substring(1));
                    // Interfaces without a concrete implementing class of that name get no
                    // generated type.
                    if (settingClass == null || settingClass.IsAbstract || !settingInterface.IsAssignableFrom(settingClass))
                        continue;

                    var settingType = Generate(module, settingClass);
                    s_SettingTypes[settingInterface] = settingType;
                    s_SettingTypes[settingClass] = settingType;
                }
            }
        }

        /// <summary>
        /// The generated type for a settings interface or class.
        /// </summary>
        public static Type GetSettingType(Type type)
        {
            GenerateSettingTypes();
            lock (s_Lock)
            {
                if (s_SettingTypes.TryGetValue(type, out var settingType))
                    return settingType;
            }

            // Reached for any type that was not mapped, including a generated type itself.
            throw new ArgumentException($"'{type.Name}' is not a settings type.", nameof(type));
        }

        /// <summary>
        /// The generated type with the given name, or null.
        /// </summary>
        public static Type GetSettingType(string name)
        {
            GenerateSettingTypes();
            lock (s_Lock)
            {
                // Each generated type appears under two keys, but FirstOrDefault still returns
                // that one type. An unknown name gives null.
                return s_SettingTypes.Values.FirstOrDefault(t => t.Name == name);
            }
        }

        private static Type Generate(ModuleBuilder module, Type settingClass)
        {
            // The namespace adds .Generated, but Type.Name stays the class name, which
            // SaveSettings writes as the element name and the string lookup matches.
            var builder = module.DefineType(settingClass.Namespace + ".Generated." + settingClass.Name,
                TypeAttributes.Public | TypeAttributes.Class | TypeAttributes.Sealed, settingClass, new[] { typeof(IXmlSerializable) });
            // Calls the base class's parameterless constructor, so each settings class needs one.
            builder.DefineDefaultConstructor(MethodAttributes.Public);

            // These are the flags an implicit interface implementation needs: CreateType binds
            // these methods to IXmlSerializable by name and signature.
            const MethodAttributes attributes = MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.Final |
                                                MethodAttributes.HideBySig | MethodAttributes.NewSlot;

            var getSchema = builder.DefineMethod(nameof(IXmlSerializable.GetSchema), attributes, typeof(XmlSchema), Type.EmptyTypes);
            var il = getSchema.GetILGenerator();
            il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Ret);

            DefineSerializerCall(builder, attributes, nameof(IXmlSerializable.ReadXml), typeof(XmlReader), nameof(SettingsXmlSerializer.DeserializeSettings));
            DefineSerializerCall(builder, attributes, nameof(IXmlSerializable.WriteXml), typeof(XmlWriter), nameof(SettingsXmlSerializer.SerializeSettings));

            return builder.CreateType();
        }

        /// <summary>
        /// Defines method(parameter) as SettingsXmlSerializer.serializerMethod(parameter, this).
        /// </summary>
        private static void DefineSerializerCall(TypeBuilder builder, MethodAttributes attributes, string name, Type parameterType, string serializerMethod)
        {
            var method = builder.DefineMethod(name, attributes, typeof(void), new[] { parameterType });
            var il = method.GetILGenerator();
            // Argument 1 is the reader or writer and argument 0 is this, so the serializer
            // receives them in that order.
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldarg_0);
            // The serializer method is found by name alone, so it must be public and not
            // overloaded.
            il.Emit(OpCodes.Call, typeof(SettingsXmlSerializer).GetMethod(serializerMethod));
            il.Emit(OpCodes.Ret);
        }
    }
}
