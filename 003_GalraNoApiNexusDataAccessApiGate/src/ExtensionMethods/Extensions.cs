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
                // long 5 read as int 5.
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch (InvalidCastException)
            {
                // Only InvalidCastException is swallowed; format or overflow errors from
                // ChangeType still propagate.
                return default;
            }
        }
        else
        {
            return default;
        }
    }
    
    /// <summary>
    /// Async counterpart that works on any DbDataReader, with the same null and cast fallbacks.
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
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch (InvalidCastException)
            {
                return default;
            }
        }

        return default;
    }
}
