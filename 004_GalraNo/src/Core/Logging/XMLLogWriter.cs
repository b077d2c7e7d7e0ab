/*
 * Appends log events as XML to a .log file and keeps a companion .xml file that pulls that file in
 * through an external entity, so the .log holds only a run of event elements. The constructor
 * prepares both files and a RollingFileWriter for archiving. WriteMessage archives and then
 * appends under padlock, and Dispose writes a stop entry once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Runtime.InteropServices;
using System.Diagnostics;
using GalraNo.Api.Common.Encryption;

namespace GalraNo.Core.Logging
{
	[ComVisible(true)]
	public class XMLLogWriter : LogWriter
	{
		readonly string _eventFilename;

		public XMLLogWriter(string logName, string filename) : this(logName, filename, false)
		{
            
		}
		
        public XMLLogWriter(string logName, string filename, bool encrypted) : base(logName) 
		{
			if (filename == null) 
			{
				throw new ArgumentNullException("filename");
			}
			IsEncrypted = encrypted;
			FileInfo logFile= new FileInfo(filename);

			EventLogEx.WriteEntrySafe("GalraNo.Core","XMLLogWriter created with file: " + logFile.FullName,EventLogEntryType.Information);
		
			if (!logFile.Directory.Exists) 
			{
				logFile.Directory.Create();
			}

			LogFileDirectory = logFile.Directory.ToString();
			// The archive folder defaults to LogArchive under the log file's folder; the chained
			// constructors overwrite it only after this whole body, the RollingFileWriter creation
			// included, has run.
			ArchiveLogFileDirectory = Path.Combine(logFile.Directory.ToString(), @"LogArchive\");

			// Both names keep the given folder and base name and change only the extension, so
			// logs/app.txt gives logs/app.xml and logs/app.log.
			Filename = Path.GetDirectoryName(filename) + Path.DirectorySeparatorChar.ToString() + Path.GetFileNameWithoutExtension(filename) + ".xml";
			_eventFilename = 
				Path.GetDirectoryName(filename) + Path.DirectorySeparatorChar.ToString() + Path.GetFileNameWithoutExtension(filename) + ".log";


			LogFileArchiver = new RollingFileWriter(_eventFilename, LogFileDirectory, ArchiveLogFileDirectory, ArchiveMBThreshold);

			// CreateText overwrites the .xml on every construction. The DOCTYPE declares the
			// entity events as the .log file, and &events; inside logfile makes the events its
			// children for parsers that resolve external entities.
			using (StreamWriter outFile = File.CreateText(Filename))
			{
				outFile.WriteLine("<?xml version=\"1.0\"?>");
				outFile.WriteLine("<!DOCTYPE logfile [");
				outFile.WriteLine("<!ENTITY events");
				outFile.WriteLine("SYSTEM \"" + Path.GetFileName(_eventFilename) + "\">");
				outFile.WriteLine("]>");
				outFile.WriteLine("<logfile>");
				outFile.WriteLine("&events;");
				outFile.WriteLine("</logfile>");
			}
			WriteMessage(new QueueMsg(logName + " Log Trace Started " + System.DateTime.Now.ToString("yyyy'-'MM'-'dd HH':'mm':'ss'.'fff")));
		}

		public XMLLogWriter(string logName, string filename, string archiveLogDirectory) : this(logName, filename)
		{
			ArchiveLogFileDirectory = archiveLogDirectory;
		}

		public XMLLogWriter(string logName, string filename, string archiveLogDirectory, bool encrypted) : this(logName, filename, encrypted)
		{
			ArchiveLogFileDirectory = archiveLogDirectory;
		}

		public XMLLogWriter(string logName, string filename, string archiveLogDirectory, long archiveThreshold, bool encrypted) : this(logName, filename, archiveLogDirectory, encrypted)
		{
			ArchiveMBThreshold = archiveThreshold;
		}

        public override void Dispose()
        {
            lock(padlock)
            {
                if (disposed) return;
                base.Dispose();
                if (Logger.Logging)
                {
                    // When Logger.Logging is true the stop entry goes through
                    // LogProvider.Instance; otherwise it is written directly, which takes padlock
                    // again on the same thread, and lock allows that.
                    LogProvider.Instance.WriteMessage(LogLevel .Administrative ,this, "Stopped Log Trace at " + System.DateTime.Now.ToString("yyyy'-'MM'-'dd HH':'mm':'ss'.'fff"), null);
                }
                else
                {
                    WriteMessage(new QueueMsg("Stopped Log Trace at " + System.DateTime.Now.ToString("yyyy'-'MM'-'dd HH':'mm':'ss'.'fff")));
                }
            }       
        }

        public override void WriteMessage(QueueMsg msg)
        {
            lock (padlock)
            {
                // Archiving runs before each append under the same lock, so no other WriteMessage
                // on this writer can write between the two.
                ArchiveLogFile(false);
                WriteXMLMessage(msg);
            }
        }

        void WriteXMLMessage(QueueMsg msg)
        {
            if (_eventFilename == null)
            {
                return;
            }

            if (!Directory.Exists(LogFileDirectory))
            {
                // The folder is recreated if it was removed after construction.
                Directory.CreateDirectory(LogFileDirectory);
            }

            var encryptionProvider = new EncryptionProvider();
            // The file is opened and closed for each message, and a new EncryptionProvider is
            // built each time.
            using (StreamWriter outFile = File.AppendText(_eventFilename))
            {
                XmlTextWriter xmlWriter = new XmlTextWriter(outFile);
                xmlWriter.Formatting = Formatting.Indented;
                xmlWriter.WriteStartElement("event");
                xmlWriter.WriteElementString("datetime", msg.dateTime.ToString("yyyy'-'MM'-'dd HH':'mm':'ss'.'fff"));
                xmlWriter.WriteElementString("level", msg.level.ToString());
                // The encrypted element records the flag so a reader can tell ciphertext from
                // plain text; element names, dictionary keys included, are never encrypted.
                xmlWriter.WriteElementString("encrypted", IsEncrypted.ToString());

                xmlWriter.WriteElementString("message", IsEncrypted ? encryptionProvider.EncryptWithPasswordKey(msg.msg.ToString(), Encoding.Unicode) : msg.msg.ToString());

                if (!string.IsNullOrWhiteSpace(msg.CorrelationId))
                {
                    xmlWriter.WriteElementString("correlationId", msg.CorrelationId);
                }

                if (msg.extraInfo != null)
                {
                    // A Dictionary<string, string> becomes one element per pair, named by its key;
                    // any other extraInfo is written as its ToString() under extraInfo.
                    var extraInfoDic = msg.extraInfo as Dictionary<string, string>;
                    if (extraInfoDic != null)
                    {
                        foreach (var item in extraInfoDic)
                        {
                            xmlWriter.WriteElementString(item.Key, IsEncrypted ? encryptionProvider.EncryptWithPasswordKey(item.Value, Encoding.Unicode) : item.Value);
                        }
                    }
                    else
                    {
                        xmlWriter.WriteElementString("extraInfo", IsEncrypted ? encryptionProvider.EncryptWithPasswordKey(msg.extraInfo.ToString(), Encoding.Unicode) : msg.extraInfo.ToString());
                    }
                }
                // Close ends the open event element and closes the underlying StreamWriter; no XML
                // declaration is written, so each event is a bare fragment.
                xmlWriter.Close();
            }
        }
    }
}
