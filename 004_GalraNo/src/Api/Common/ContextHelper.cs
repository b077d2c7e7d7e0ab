using System;
using System.Data.Common;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using System.Runtime.CompilerServices;

namespace GalraNo.Api.Common
{
    /// <summary>
    /// Builds a DbConnection from a connection string builder: a "Provider" key selects the
    /// factory, and without one an SqlConnection is used.
    /// </summary>
    public static class ContextHelper
    {
        /// <summary>
        /// Matches "; Connection Timeout = &lt;digits&gt;" in any case. The leading semicolon is
        /// required, so a timeout given as the first key is not matched. Exactly one whitespace
        /// character must sit between the two words.
        /// </summary>
        static readonly Regex m_ConnectionRegEx = new Regex(@";\s*Connection\sTimeout\s*=\s*\d+", RegexOptions.IgnoreCase);
        const string ProviderNameKey = "Provider";

        /// <summary>
        /// Creates a connection with the underlying Sql data provider
        /// </summary>
        /// <param name="dbConnectionStringBuilder"></param>
        /// <returns></returns>
        public static DbConnection CreateConnection(DbConnectionStringBuilder dbConnectionStringBuilder)
        {
            // With no builder and no entry assembly, this returns an SqlConnection with no
            // connection string instead of throwing. The caller must set one before opening.
            if (dbConnectionStringBuilder == null && Assembly.GetEntryAssembly() == null) // ASP.NET context doesn't have entry assembly
            {
                return new SqlConnection();
            }

            if (dbConnectionStringBuilder == null) throw new Exception("No connection string specified.");

            // Every matched timeout is forced to 15 seconds, e.g. "Server=x; Connection
            // Timeout=60" becomes "Server=x;Connection Timeout=15". This rewrites the caller's
            // builder.
            dbConnectionStringBuilder.ConnectionString =
                m_ConnectionRegEx.Replace(dbConnectionStringBuilder.ConnectionString, ";Connection Timeout=15");

            if (dbConnectionStringBuilder.ContainsKey(ProviderNameKey))
            {
                var providerName = dbConnectionStringBuilder[ProviderNameKey];
                if (providerName != null)
                {
                    var dbFactory = GetDbProviderFactory(providerName.ToString());
                    var conn = dbFactory.CreateConnection();
                    if (conn != null)
                    {
                        // The key is removed from the caller's builder only when a factory
                        // produced a connection, and before the string is copied to it.
                        dbConnectionStringBuilder.Remove(ProviderNameKey);
                        conn.ConnectionString = dbConnectionStringBuilder.ConnectionString;
                        return conn;
                    }
                }
            }

            // Reached when there is no Provider key, its value is null, or the factory returned no
            // connection. In the last case the Provider key stays in the string.
            return new SqlConnection(dbConnectionStringBuilder.ConnectionString);
        }

        /// <summary>
        /// Maps a provider name to a factory without regard to case. Unknown names throw
        /// NotSupportedException. Only SqlClient is bound at compile time; the others are found by
        /// type name at run time.
        /// </summary>
        static DbProviderFactory GetDbProviderFactory(string providerName)
        {
            providerName = providerName.ToLower();

            switch (providerName)
            {
                case "system.data.sqlclient":
                    // The "system.data.sqlclient" name is also served by the
                    // Microsoft.Data.SqlClient factory.
                    return Microsoft.Data.SqlClient.SqlClientFactory.Instance;

                case "system.data.sqlite":
                case "microsoft.data.sqlite":
                    return GetDbProviderFactory("Microsoft.Data.Sqlite.SqliteFactory", @"Microsoft.Data.Sqlite");

                case "mysql.data.mysqlclient":
                case "mysql.data":
                    return GetDbProviderFactory("MySql.Data.MySqlClient.MySqlClientFactory", @"MySql.Data");

                case "npgsql":
                    return GetDbProviderFactory("Npgsql.NpgsqlFactory", @"Npgsql");

                default:
                    throw new NotSupportedException($"Not supported {providerName}");
            }
        }

        /// <summary>
        /// Gets a DbProviderFactory based on the static Instance property of the factory
        /// class passed in as a string (full namespace qualified). It accesses it's static
        /// Instance property and returns. If the type is already loaded it use it,
        /// or else it gets loaded dynamically.
        /// </summary>
        /// <param name="dbProviderFactoryTypename"></param>
        /// <param name="assemblyName"></param>
        /// <returns></returns>
        static DbProviderFactory GetDbProviderFactory(string dbProviderFactoryTypename, string assemblyName)
        {
            // Types already visible are tried first; the assembly is loaded and the lookup retried
            // only when this gives null.
            var result = ReflectionUtils.GetStaticProperty(dbProviderFactoryTypename, "Instance");

            // try to force load
            if (result == null && ReflectionUtils.LoadAssembly(assemblyName) != null)
            {
                result = ReflectionUtils.GetStaticProperty(dbProviderFactoryTypename, "Instance");
            }

            // Reached when the type or its Instance member is still not found after the load
            // attempt.
            if (result == null)
            {
                throw new InvalidOperationException($@"ERROR");
            }            

            // Gives null if Instance is not a DbProviderFactory.
            return result as DbProviderFactory;
        }
    }

    /// <summary>
    /// Resolves types and static members by name. Lookup failures return null rather than throw,
    /// except for errors from LoadFrom.
    /// </summary>
    public class ReflectionUtils
    {        
        /// <summary>
        /// Allows you to load an assembly either by trying to locate it by Assemblyname or as a fully qualified path name.
        /// </summary>
        /// <param name="assemblyName">Just the DLL name without extension or full path name. Try as assembly name first, then try as path</param>
        /// <returns></returns>
        public static Assembly LoadAssembly(string assemblyName)
        {
            Assembly assembly;
            try
            {
                // Any failure of Assembly.Load is swallowed, and the name is then tried as a file
                // path.
                assembly = Assembly.Load( assemblyName);     // try to load from assembly path first
            }
            catch (Exception)
            {
                assembly = null;
            }
            if (assembly != null)
                return assembly;

            // Only an existing file reaches LoadFrom, and exceptions from LoadFrom propagate to
            // the caller.
            if (!System.IO.File.Exists(assemblyName))       
                return null;        

            return System.Reflection.Assembly.LoadFrom(assemblyName);   // try to load from current path
        }
    

        /// <summary>
        /// Returns a Type from a string name of the type.
        /// Attempts to load it from loaded assemblies or
        /// directly through Reflection using Type.GetType(),
        /// or as a last resort by manually loading the
        /// assemblyName passed in (assumes no path).
        /// </summary>
        /// <param name="typeName">The name of the type, including full namespace</param>
        /// <param name="assemblyName"> Just the DLL name without extension or full path name. It also attempts to locate as a  path name in the Assembly and current directory.</param>
        /// <returns></returns>
        public static Type GetTypeFromName(string typeName, string assemblyName)
        {
            // Without an assembly-qualified name, Type.GetType searches only the calling assembly
            // and the core library, hence the scan below.
            Type type = Type.GetType(typeName, false);
            if (type != null) 
                return type;

            // .NET doesn't search DLLs in the /bin folder
            // so let's try the assemblies already loaded
            foreach (Assembly curAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // If several loaded assemblies define the same full name, the first one in load
                // order wins.
                type = curAssembly.GetType(typeName, false);
                if (type != null) 
                    break;
            }

            if (type != null) 
                return type;

            // try to explicitly load the assembly
            if (string.IsNullOrEmpty (assemblyName) )
                return null;

            var loadedAssembly = LoadAssembly(assemblyName);
            if (loadedAssembly == null) 
                return null;

            // retry once we've force loaded assemblies
            return loadedAssembly.GetType(typeName, false);
        }

        /// <summary>
        /// Returns a Type from a string name of the type.
        /// Attempts to load it from loaded assemblies or
        /// directly through Reflection using Type.GetType(),
        /// </summary>
        /// <param name="typeName">The name of the type, including full namespace</param>
        /// <returns></returns>
        public static Type GetTypeFromName(string typeName)
        {
            // A null assembly name skips the explicit load, so this returns null unless the type
            // is already loaded.
            return GetTypeFromName(typeName, null);
        }

        /// <summary>
        /// Method that retrieves the value of a static property
        /// via it's property name.
        /// </summary>
        /// <param name="typeName">Full qualified type name (namespace)</param>
        /// <param name="property">Property name</param>
        /// <returns></returns>
        public static object GetStaticProperty(string typeName, string property)
        {
            Type type = GetTypeFromName(typeName);
            if (type == null) 
                return null;

            return GetStaticProperty(type, property);
        }

        /// <summary>
        /// Method that retrieves the value of a static property
        /// via it's property name.
        /// </summary>
        /// <param name="type">A System.Type reference</param>
        /// <param name="property">Property name</param>
        /// <returns></returns>
        public static object GetStaticProperty(Type type, string property)
        {
            object result;
            try
            {
                // GetField lets a public static field of that name resolve too. Any exception,
                // including a missing member, yields null, so a missing member and a null value
                // look the same.
                result = type.InvokeMember(property, BindingFlags.GetProperty | BindingFlags.GetField | BindingFlags.Static | BindingFlags.Public, null, type, null);
            }
            catch
            {
                return null;
            }

            return result;
        }

    }
}
