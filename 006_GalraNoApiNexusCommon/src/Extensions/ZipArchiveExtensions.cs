/*
 * Extracts a zip archive into a directory. When overwrite is false it uses the framework's own
 * extraction. When overwrite is true it goes entry by entry, replacing existing files, reporting
 * progress for each entry and refusing any entry that would land outside the destination.
 */
using System;
using System.IO;
using System.IO.Compression;
using GalraNo.Api.Nexus.Common.Enums;
using GalraNo.Api.Nexus.Common.Helpers;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Common.Providers.FileSystem;

namespace GalraNo.Api.Nexus.Common.Extensions
{
  public static class ZipArchiveExtension
  {
    public static void ExtractToDirectory(this ZipArchive archive, string destinationDirectoryName, bool overwrite, ServiceType serviceType, IProgress<ProgressReporting> progress = null, int progressPercent = 0)
    {
      if (!overwrite)
      {
        // The framework overload throws IOException if a target file already exists.
        archive.ExtractToDirectory(destinationDirectoryName);
        return;
      }

      // The trailing separator stops the prefix test from accepting a sibling folder: without it,
      // a root ending in "out" would also accept paths under "output".
      var destinationRoot = Path.GetFullPath(Path.Combine(destinationDirectoryName, "."));
      if (!destinationRoot.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
      {
        destinationRoot += Path.DirectorySeparatorChar;
      }

      var counter = 1;
      foreach (ZipArchiveEntry file in archive.Entries)
      {
        // Every report carries the same progressPercent passed in; only the message advances, as
        // in "Extracting file: 3 of 10".
        progress?.Report(new ProgressReporting(progressPercent, $"Extracting file: {counter} of {archive.Entries.Count}", serviceType));
        counter++;
        var completeFileName = Path.GetFullPath(Path.Combine(destinationDirectoryName, file.FullName));
        if (!completeFileName.StartsWith(destinationRoot, StringComparison.OrdinalIgnoreCase))
        {
          throw new IOException($"Extracting zip entry '{file.FullName}' would have resulted in a file outside the specified destination directory.");
        }
        var directory = Path.GetDirectoryName(completeFileName);
        if (!Directory.Exists(directory) && directory != null)
        {
          Directory.CreateDirectory(directory);
        }

        // An entry with an empty Name is a folder entry; its directory was just created, so there
        // is no file to write.
        if (file.Name == string.Empty)
        {
          continue;
        }
        file.ExtractToFile(completeFileName, true);
      }
    }
  }

  /// <summary>
  /// Immutable record of a total, a processed count and the current item name, all fixed by the
  /// constructor.
  /// </summary>
  public class ZipProgress
  {
    public ZipProgress(int total, int processed, string currentItem)
    {
      Total = total;
      Processed = processed;
      CurrentItem = currentItem;
    }

    public int Total { get; }
    public int Processed { get; }
    public string CurrentItem { get; }
  }

}
