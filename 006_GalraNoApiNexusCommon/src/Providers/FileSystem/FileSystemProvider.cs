/*
 * Puts file-system, environment, drive and file-version calls behind IFileSystemProvider so
 * callers can substitute them. Most methods forward to a single framework call, and framework
 * exceptions pass through unchanged. GetFileInfo and GetDirectoryInfo return the wrapper providers
 * rather than FileInfo or DirectoryInfo. GetEffectiveRights is the exception: it matches the
 * current Windows user and groups against a file's access rules to work out the rights granted. It
 * also turns any failure into an empty rights value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using GalraNo.Api.Nexus.Common.Extensions;

namespace GalraNo.Api.Nexus.Common.Providers.FileSystem
{
    public class FileSystemProvider : IFileSystemProvider
    {
        public string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        public string GetEnvironmentVariable(string variable)
        {
            return Environment.GetEnvironmentVariable(variable);
        }

        public string[] GetDirectories(string path)
        {
            return Directory.GetDirectories(path);
        }

        public bool DirectoryExists(string directoryPath)
        {
            return Directory.Exists(directoryPath);
        }

        public string GetProgramFilesFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        }

        public IDirectoryInfoProvider GetDirectoryInfo(string path)
        {
            return new DirectoryInfoProvider(new DirectoryInfo(path));
        }

        public IFileInfoProvider GetFileInfo(string path)
        {
            return new FileInfoProvider(new FileInfo(path));
        }

        public string GetSystemDirectory()
        {
            return Environment.SystemDirectory;
        }

        public string GetPathRoot(string path)
        {
            return Path.GetPathRoot(path);
        }

        /// <summary>
        /// The result is in bytes, and AvailableFreeSpace is the space left to the current user,
        /// which disk quotas can make smaller than the drive's total free space.
        /// </summary>
        public long DriveInfoAvailableFreeSpace(string driveName)
        {
            return (new DriveInfo(driveName)).AvailableFreeSpace;
        }

        public long DriveInfoTotalSize(string driveName)
        {
            return (new DriveInfo(driveName)).TotalSize;
        }

        /// <summary>
        /// The roots of the ready fixed drives, for example "C:\".
        /// </summary>
        public List<string> GetDrives()
        {
            return DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady).Select(d => d.Name).ToList();
        }

        public StreamReader GetFileStreamReader(string filePath)
        {
            return new StreamReader(filePath);
        }

        /// <summary>
        /// A rooted later part discards the earlier ones: Combine("C:\a", "D:\b") gives "D:\b".
        /// </summary>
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
            // CreateText creates the file, or truncates it if it exists. Disposing at once
            // releases the handle and leaves an empty file.
            File.CreateText(filePath).Dispose();
        }

        public void AppendAllLines(string filePath, IEnumerable<string> contents)
        {
            File.AppendAllLines(filePath, contents);
        }

        /// <summary>
        /// A relative path is resolved against the current working directory.
        /// </summary>
        public string NormalizeDirectoryPath(string directoryPath)
        {
            return new DirectoryInfo(directoryPath).FullName;
        }

        /// <summary>
        /// Returns null for a root path such as "C:\".
        /// </summary>
        public string GetDirectoryName(string filePath)
        {
            return Path.GetDirectoryName(filePath);
        }

        public void CopyFile(string sourceFile, string destFile, bool overwrite)
        {
            File.Copy(sourceFile, destFile, overwrite);
        }

        public string GetCommonApplicationDataFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }

        public FileSystemRights GetEffectiveRights(string path)
        {
            return GetEffectiveRights(GetFileInfo(path));
        }

        public string GetCompanyNameFromFileVersion(string fileName)
        {
            return FileVersionInfo.GetVersionInfo(fileName).CompanyName;
        }

        /// <summary>
        /// Works out the rights the current process identity actually has on the file.
        /// </summary>
        protected FileSystemRights GetEffectiveRights(IFileInfoProvider fileInfo)
        {
            try
            {
                using var identity = WindowsIdentity.GetCurrent();
                // Collects the user's security identifier and every group identifier, so a rule
                // granted through group membership also counts.
                var identifiers = new HashSet<string> { identity.User?.Value };
                identity.Groups?.ForEach(g => identifiers.Add(g.Value));

                // Each rule's identity is translated to a security identifier before the compare,
                // because the set holds identifier strings.
                var effectiveFileAccessRules = fileInfo.GetAccessRules().Cast<FileSystemAccessRule>()
                    .Where(rule => identifiers.Contains(rule.IdentityReference.Translate(typeof(SecurityIdentifier)).Value));

                // AppendData & ~AppendData is zero, so allowed and denied both start with no
                // rights set.
                var allowed = FileSystemRights.AppendData;
                allowed = allowed & ~allowed;
                var denied = allowed;

                foreach (var fileAccessRule in effectiveFileAccessRules)
                {
                    if (fileAccessRule.AccessControlType == AccessControlType.Deny)
                    {
                        denied |= fileAccessRule.FileSystemRights;
                    }
                    else
                    {
                        allowed |= fileAccessRule.FileSystemRights;
                    }
                }

                // Deny wins over allow: with allowed = Read|Write and denied = Write,
                // (Read|Write|Write) ^ Write leaves Read. A denied right that was never allowed is
                // also removed, because the OR adds it before the XOR clears it.
                return (allowed | denied) ^ denied;
            }
            catch (Exception)
            {
                // Any exception, including one from a null rule collection or a failed identity
                // translation, yields no rights.
                return FileSystemRights.AppendData & ~FileSystemRights.AppendData;
            }
        }

		public void WriteAllText(string path, string contents)
		{
			File.WriteAllText(path, contents);
		}

        public void Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            File.Copy(sourceFileName, destFileName, overwrite);
        }
    }
}
