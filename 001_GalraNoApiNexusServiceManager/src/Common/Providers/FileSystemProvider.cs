/*
 * Wraps the System.IO file, directory and path calls behind an interface, so callers can read,
 * create and append to files and resolve paths through one injectable object.
 */
using System.Collections.Generic;
using System.IO;

namespace GalraNo.Api.Nexus.ServiceManager.Common.Providers
{
    public class FileSystemProvider : IFileSystemProvider
    {
        /// <summary>
        /// The caller owns the returned reader and must dispose it to release the file handle.
        /// </summary>
        public StreamReader GetFileStreamReader(string filePath)
        {
            return new StreamReader(filePath);
        }

        public string Combine(params string[] paths)
        {
            return Path.Combine(paths);
        }

        public bool FileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        public void CreateFile(string filePath)
        {
            // CreateText opens a writer, so disposing it at once leaves an empty file (emptying an
            // existing one) and closes the handle.
            File.CreateText(filePath).Dispose();
        }

        public void AppendAllLines(string filePath, IEnumerable<string> contents)
        {
            File.AppendAllLines(filePath, contents);
        }

        public bool DirectoryExists(string directoryPath)
        {
            return Directory.Exists(directoryPath);
        }

        public string NormalizeDirectoryPath(string directoryPath)
        {
            // A relative path such as "logs" resolves against the current directory, and the
            // directory need not exist.
            return new DirectoryInfo(directoryPath).FullName;
        }
    }
}
