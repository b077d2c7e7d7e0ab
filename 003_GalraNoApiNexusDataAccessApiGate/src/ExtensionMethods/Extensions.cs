using System;
using System.Data.Common;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.ExtensionMethods;

public static class Extensions
{
    // Seems like MySqlClient doesn't support a proper generic GetValue<T>()
    public static T SafeGetValue<T>(this MySqlDataReader reader, int colIndex)
    {
        // A database NULL yields default(T), e.g. 0 for int and null for string.
        if (!reader.IsDBNull(colIndex))
        {
            var value = reader.GetValue(colIndex);

            try
            {
                // Convert.ChangeType lets a column of another numeric type be read as T, e.g. a
                // long 5 read as int 5, or as int? 5 through the nullable's underlying type.
                return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            }
            catch (InvalidCastException)
            {
                // A value ChangeType cannot convert is cast as it is, so a value that is not a T
                // throws instead of reading as default.
                return (T)value;
            }
        }
        else
        {
            return default;
        }
    }
    
    /// <summary>
    /// Async counterpart that works on any DbDataReader, with the same null and cast handling.
    /// </summary>
    public static async Task<T> SafeGetValueAsync<T>(this DbDataReader reader,
        int colIndex)
    {
        if (!await reader.IsDBNullAsync(colIndex).ConfigureAwait(continueOnCapturedContext: false))
        {
            var value = await reader.GetFieldValueAsync<object>(colIndex)
                .ConfigureAwait(continueOnCapturedContext: false);

            try
            {
                return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            }
            catch (InvalidCastException)
            {
                return (T)value;
            }
        }

        return default;
    }
}
