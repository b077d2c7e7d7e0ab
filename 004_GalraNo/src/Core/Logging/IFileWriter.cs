/*
 * Describes a log file writer's location, archive thresholds and retention settings, and its
 * archive check and archive operation.
 */
using System.Collections.Generic;

namespace GalraNo.Core.Logging
{
	public interface IFileWriter
    {
        string Filename { get; }
        string LogFileDirectory { get; }
        string ArchiveLogFileDirectory { get; }
        long ArchiveMBThreshold { get; }
        int ArchiveMbDirectoryMaxSize { get; set; }
        int ArchiveDaysToKeep { get; set; }
        List<string> ArchiveLogFile();
        bool ShouldArchive();
    }
}
