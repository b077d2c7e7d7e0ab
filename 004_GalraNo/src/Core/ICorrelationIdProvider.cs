/*
 * Holds a current correlation id that callers can replace.
 */
namespace GalraNo.Core
{
    public interface ICorrelationIdProvider
    {
        string CurrentId { get; }
        void Update(string value);
    }
}
