/*
 * Writes log lines to the console, setting a foreground color and a level prefix in each method.
 * The color is never reset, so it stays in effect for later console output. Shutdown does nothing.
 */
using System;

namespace GalraNo.Api.Common.Logger
{
	public class ConsoleLogger : ILogger
	{
		public void Debug(string message)
		{
			Console.ForegroundColor = ConsoleColor.Gray;
			Console.Write("Debug: ");
			Console.WriteLine(message);
		}

		public void Error(string message)
		{
			Console.ForegroundColor = ConsoleColor.Red;
			Console.Write("Error: ");
			Console.WriteLine(message);
		}

		public void Error(Exception ex)
		{
			Console.ForegroundColor = ConsoleColor.Red;
			// A null InnerException adds nothing to the concatenation, which leaves an empty
			// middle line.
			Console.WriteLine(ex.Message +
			                  Environment.NewLine +
			                  ex.InnerException?.Message +
			                  Environment.NewLine +
			                  ex.StackTrace);

		}

		public void Error(string message, Exception ex)
		{
			Console.ForegroundColor = ConsoleColor.Red;
			Console.WriteLine(message ?? "");
			// Interpolating the exception calls its ToString, which includes the type, inner
			// exceptions and stack trace; a null ex gives an empty line.
			Console.WriteLine($"{ex}");
		}

		public void Info(string message)
		{
			Console.ForegroundColor = ConsoleColor.Cyan;
			Console.Write("Info: ");
			Console.WriteLine(message);
		}

		public void Warn(string message)
		{
			Console.ForegroundColor = ConsoleColor.DarkYellow;
			Console.Write("Warn: ");
			Console.WriteLine(message);
		}

		public void Fatal(string message)
		{
			Console.ForegroundColor = ConsoleColor.DarkRed;
			Console.Write("Fatal: ");
			Console.WriteLine(message);
		}

		public void Fatal(Exception ex)
		{
			Console.ForegroundColor = ConsoleColor.Red;
			Console.WriteLine(ex.Message +
			                  Environment.NewLine +
			                  ex.InnerException?.Message +
			                  Environment.NewLine +
			                  ex.StackTrace);
		}

		public void Shutdown()
		{
		}
	}
}
