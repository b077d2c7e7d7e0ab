/*
 * File, directory, drive and environment operations behind one interface. It covers reading,
 * writing and appending text, copying files, path helpers, drive lists and space, special folders,
 * a file's company name and the effective rights on a path.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;

namespace GalraNo.Api.Nexus.Common.Providers.FileSystem
{
    public interface IFileSystemProvider
    {
        string ReadAllText(string path);
        string GetEnvironmentVariable(string variable);
        string[] GetDirectories(string path);
        bool DirectoryExists(string directoryPath);
        string GetProgramFilesFolder();
        IDirectoryInfoProvider GetDirectoryInfo(string path);
        IFileInfoProvider GetFileInfo(string path);
        string GetSystemDirectory();
        string GetPathRoot(string path);
        /// <summary>
        /// Sizes come back as long because drive capacities exceed the int range.
        /// </summary>
        long DriveInfoAvailableFreeSpace(string driveName);
        long DriveInfoTotalSize(string driveName);
        List<string> GetDrives();
        StreamReader GetFileStreamReader(string filePath);
        /// <summary>
        /// Takes params, so any number of path segments can be joined in one call.
        /// </summary>
        string Combine(params string[] paths);
        bool FileExists(string filePath);
        void CreateFile(string filePath);
        void AppendAllLines(string filePath, IEnumerable<string> contents);
        string NormalizeDirectoryPath(string directoryPath);
        string GetDirectoryName(string filePath);
        /// <summary>
        /// CopyFile and Copy have the same parameters, both with an overwrite flag.
        /// </summary>
        void CopyFile(string sourceFile, string destFile, bool overwrite);
        string GetCommonApplicationDataFolder();
        FileSystemRights GetEffectiveRights(string path);
        string GetCompanyNameFromFileVersion(string fileName);
        void WriteAllText(string path, string contents);
        void Copy(string sourceFileName, string destFileName, bool overwrite);
    }
}
