/*
 * Handler delegate whose message and flag are passed by reference, letting handlers change both.
 */
namespace GalraNo.Core.Logging
{
	public delegate void MessageLoggingHandler(object sender, ref QueueMsg msg, ref bool logOriginal);
}
