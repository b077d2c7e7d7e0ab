using System.Collections.Generic;
using System.IO;

namespace GalraNo.Api.Nexus.ServiceManager.Common.Providers
{
    /// <summary>
    /// This interface serves as a wrapper for the System.IO.File class to facilitate easy mocking in unit tests.
    /// It provides abstraction over file system operations for better testability.
    /// </summary>
    public interface IFileSystemProvider
    {
        /// <summary>
        /// Opens a stream reader for a specified file.
        /// </summary>
        /// <param name="filePath">The path of the file to read.</param>
        /// <returns>A StreamReader for the specified file.</returns>
        StreamReader GetFileStreamReader(string filePath);

        /// <summary>
        /// Combines multiple path segments into one path.
        /// </summary>
        /// <param name="paths">An array of parts of the path.</param>
        /// <returns>A combined path.</returns>
        string Combine(params string[] paths);

        /// <summary>
        /// Determines whether the specified file exists.
        /// </summary>
        /// <param name="filePath">The path of the file.</param>
        /// <returns>true if the file exists, false otherwise</returns>
        bool FileExists(string filePath);

        /// <summary>
        /// Creates or overwrites a file in the specified path.
        /// </summary>
        /// <param name="filePath">The path and name of the file to create.</param>
        void CreateFile(string filePath);

        /// <summary>
        /// Opens a file and appends the specified lines to it
        /// </summary>
        /// <param name="filePath">path and name of the file that new lines will appended to</param>
        /// <param name="contents">IEnumerable of string, each of which will be written as a new line</param>
        void AppendAllLines(string filePath, IEnumerable<string> contents);

        /// <summary>
        /// Normalizes the provided directory path by removing redundant components such as . and .. and ensures consistent path format
        /// </summary>
        /// <param name="directoryPath">Raw directory path string to be normalized</param>
        /// <returns>Normalized version of the input directory path</returns>
        string NormalizeDirectoryPath(string directoryPath);

        /// <summary>
        /// Checks whether specified directory path exists on the filesystem
        /// </summary>
        /// <param name="directoryPath">Path of the directory to check for existence</param>
        /// <returns>True if the directory exists, otherwise false</returns>
        bool DirectoryExists(string directoryPath);
    }
}
