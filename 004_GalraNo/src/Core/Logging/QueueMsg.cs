/*
 * Carries one log message through the logging queue with its level, local creation time, an
 * optional target LogWriter, extra data and a correlation id. The constructors default the level
 * to Info and the writer to null, and ToString formats the message for plain-text output.
 */
using System;

namespace GalraNo.Core.Logging
{
    public class QueueMsg
    {
        public object extraInfo;
        public string msg;
        public LogLevel level;
        public DateTime dateTime;
        public LogWriter LogTarget
        {
            get { return logWriter; }
        }
        internal LogWriter logWriter;
        public string CorrelationId;

        public QueueMsg(string msg)
        {
            this.msg = msg;
            this.level = LogLevel.Info;
            this.dateTime = DateTime.Now;
            this.logWriter = null;
        }

        public QueueMsg(string msg, LogLevel level)
        {
            this.msg = msg;
            this.level = level;
            this.dateTime = DateTime.Now;
            this.logWriter = null;
        }

        public QueueMsg(string msg, LogLevel level, LogWriter logWriter)
        {
            this.msg = msg;
            this.level = level;
            this.dateTime = DateTime.Now;
            this.logWriter = logWriter;
        }

        public QueueMsg(string msg, LogLevel level, LogWriter logWriter, object extraInfo)
        {
            this.msg = msg;
            this.level = level;
            this.dateTime = DateTime.Now;
            this.logWriter = logWriter;
            this.extraInfo = extraInfo;
        }

        public QueueMsg(string msg, LogLevel level, string logWriter, object extraInfo)
        {
            this.msg = msg;
            this.level = level;
            this.dateTime = DateTime.Now;
            // The writer is looked up by name through LogProvider.Instance.FindLogWriter when the
            // message is built.
            this.logWriter = LogProvider.Instance.FindLogWriter(logWriter);
            this.extraInfo = extraInfo;
        }

        public QueueMsg(LogLevel level, LogWriter logWriter, object extraInfo)
        {
            // msg comes from extraInfo.ToString() and stays null when extraInfo is null.
            if (extraInfo != null) this.msg = extraInfo.ToString();
            this.level = level;
            this.dateTime = DateTime.Now;
            this.logWriter = logWriter;
            this.extraInfo = extraInfo;

        }

        public override string ToString()
        {
            switch (level)
            {
                case LogLevel.Raw:
                    return msg;
                default:
                    // Raw messages come back as they are. Others get a bracketed timestamp whose
                    // quoted separators stay literal under any culture, then the level padded to 8
                    // characters (Info becomes Info plus four spaces), then a colon and the text.
                    return String.Format("[{0}] {1,-8} : {2}", dateTime.ToString("yyyy'-'MM'-'dd HH':'mm':'ss'.'fff"), level, msg);
            }
        }
    }
}
