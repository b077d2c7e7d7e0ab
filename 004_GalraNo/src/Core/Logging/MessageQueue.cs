using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GalraNo.Core.Logging
{
    /// <summary>
    /// The main queue that messages are joined to, to be picked up by the logging threads
    /// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public class MessageQueue : Queue<QueueMsg>
	{
	}
}
