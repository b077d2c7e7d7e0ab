/*
 * Declares a log-event delegate and a LogLevel enum whose members have explicit values from 0 to
 * 9.
 */
namespace GalraNo.Core.Logging
{
	public delegate void LogEventHandler( object sender, LogEventArgs e );

    public enum LogLevel
    {
        Administrative = 0,
        Fatal = 1,
        Critical = 2,
        Error = 3,
        Warning = 4,
        Info = 5,
        Trace = 6,
        Protocol = 7,
        SQL = 8,
        Raw = 9
    }
}
