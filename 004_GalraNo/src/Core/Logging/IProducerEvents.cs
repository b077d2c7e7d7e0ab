/*
 * Exposes the MessageLogging event so subscribers can see messages as they are logged.
 */
namespace GalraNo.Core.Logging
{
	public interface IProducerEvents
    {
        event MessageLoggingHandler MessageLogging;
    }
}
