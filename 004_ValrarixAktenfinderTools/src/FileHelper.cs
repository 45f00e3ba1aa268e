/*
 * Saves, reads, copies, zips and deletes files on disk. The two save overloads, both byte readers
 * and DeleteAllFilesInDir run inside one shared static lock. As a result, a name chosen through
 * FileNameHelper.NextAvailableFilename is written before another save in this process can choose
 * it. Both saves end in SaveAsFile. Failures are logged through the NLog logger resolved from DI
 * and then rethrown, except in DeleteDirectory, which logs and continues.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Valrarix.Components.DependencyInjection;

namespace Valrarix.Aktenfinder.Tools
{
    public static class FileHelper
    {
        /// <summary>
        /// Shared by every locked method here. It only coordinates callers inside this process, not
        /// other programs using the same files.
        /// </summary>
        private static readonly object Lock = new object();

        /// <summary>
        /// Returns file name
        /// </summary>
        public static string SaveByteArrayToFile(byte[] fileBytes, string dir, string subDir, string fileName)
        {
            Validate(fileBytes, dir, subDir, fileName);

            string filePath;

            try
            {
                lock (Lock)
                {
                    // subDir must have at least two characters and contain a backslash. Its first
                    // two characters and its second backslash-separated part become two folder
                    // levels: dir 'D:\out' with subDir 'ab\cd' gives 'D:\out\ab\cd'. Any part
                    // after a further backslash is not used.
                    var saveDir = Path.Combine(
                        Path.Combine(dir, subDir.Substring(0, 2)),
                        subDir.Split('\\')[1]
                    );

                    filePath = Path.Combine(saveDir, fileName);

                    // The folder is created before the name is checked, so NextAvailableFilename
                    // looks in a real folder. Existing folders are left as they are.
                    Directory.CreateDirectory(saveDir);

                    // The 240-character cap is applied before a uniqueness suffix such as '_1' is
                    // appended.
                    filePath = StringHelper.TrimFilePathToLength(filePath, 240);
                    filePath = FileNameHelper.NextAvailableFilename(filePath);

                    SaveAsFile(filePath, fileBytes);
                }
            }
            catch (Exception ex)
            {
                DI.Resolve<NLog.ILogger>()
                  .Error(ex,
                      $"Error saving byte array to file. File: '{fileName}'");

                throw;
            }

            // Returns only the name actually written, which can differ from fileName after
            // trimming or an added counter.
            return Path.GetFileName(filePath);
        }

        public static string SaveByteArrayToFile(byte[] fileBytes, string filePath, bool returnSavedPath = false)
        {
            Validate(fileBytes, filePath);

            try
            {
                lock (Lock)
                {
                    // Unlike the other overload, the path is not trimmed, and its folder is
                    // created later in SaveAsFile.
                    filePath = FileNameHelper.NextAvailableFilename(filePath);

                    SaveAsFile(filePath, fileBytes);
                }
            }
            catch (Exception ex)
            {
                DI.Resolve<NLog.ILogger>()
                  .Error(ex,
                      $"Error saving byte array to file. File: '{filePath}'");

                throw;
            }

            // returnSavedPath chooses between the full path actually written and just its file
            // name.
            return returnSavedPath ? filePath : Path.GetFileName(filePath);
        }

        private static void SaveAsFile(string filePath, byte[] fileBytes)
        {
            try
            {
                var dirName = Path.GetDirectoryName(filePath);
                // A bare file name has no directory part, so it is rejected here.
                if (string.IsNullOrWhiteSpace(dirName))
                {
                    throw new ArgumentNullException("dirName was null or white space.");
                }

                Directory.CreateDirectory(dirName);

                // WriteAllBytes replaces an existing file. Both callers pick a free name first.
                File.WriteAllBytes(filePath, fileBytes);
            }
            catch (Exception ex)
            {
                DI.Resolve<NLog.ILogger>()
                  .Error(ex,
                      $"Error saving byte array to file. File path: '{filePath}'. Byte array length: '{fileBytes.Length}'");

                throw;
            }
        }

        public static byte[] CreateByteArrayForFile(string filePath)
        {
            lock (Lock)
            {
                // Because of the lock, this read waits for any save or delete in progress in this
                // process.
                return File.ReadAllBytes(filePath);
            }
        }

        public static byte[] CreateByteArrayForFileInUse(string filePath, string tempDir)
        {
            lock (Lock)
            {
                var copyTo = Path.Combine(tempDir, Path.GetFileName(filePath));

                // FileShare.ReadWrite lets the file be opened even while another process holds it
                // open for writing.
                using (var source = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var destination = File.Create(copyTo))
                {
                    source.CopyTo(destination);
                    // Both streams are closed before the copy is read back, so the copy is
                    // complete and no longer held open. The using blocks then dispose them again
                    // with no further effect.
                    source.Close();
                    source.Dispose();
                    destination.Close();
                    destination.Dispose();

                    var bytes = File.ReadAllBytes(copyTo);
                    // The temporary copy is removed again after its bytes are read.
                    File.Delete(copyTo);

                    return bytes;
                }
            }
        }

        public static void SaveFilesAsZip(List<Tuple<byte[], string>> files, string savePath, string password = null)
        {
            // An existing archive is refused instead of overwritten. The message shown is in
            // German.
            if (File.Exists(savePath))
            {
                throw new InvalidOperationException($"Eine Datei mit dem Namen '{Path.GetFileName(savePath)}' existiert bereits unter '{Path.GetDirectoryName(savePath)}'.");
            }

            using (var zipFile = new Ionic.Zip.ZipFile())
            {
                if (password != null)
                {
                    // The password is set before any entry is added, so the added entries are
                    // protected with it. Null leaves the archive without a password.
                    zipFile.Password = password;
                }

                foreach (var tuple in files)
                {
                    // Item2 is the entry name inside the archive and Item1 is its content.
                    zipFile.AddEntry(tuple.Item2, tuple.Item1);
                }

                zipFile.Save(savePath);
            }
        }

        public static void DeleteAllFilesInDir(string dir, bool deleteSubFolders = false)
        {
            try
            {
                lock (Lock)
                {
                    var directoryInfo = new DirectoryInfo(dir);

                    // Only files directly inside dir are removed. Subfolders and their contents
                    // stay unless deleteSubFolders is set.
                    foreach (var file in directoryInfo.GetFiles())
                    {
                        file.Delete();
                    }

                    if (deleteSubFolders)
                    {
                        foreach (var subDirectory in directoryInfo.GetDirectories())
                        {
                            // Delete(true) removes each subfolder together with everything in it.
                            subDirectory.Delete(true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DI.Resolve<NLog.ILogger>()
                  .Error(ex,
                      $"Error deleting all files in directory '{dir}'.");

                throw;
            }
        }

        public static void DeleteDirectory(string folderPath)
        {
            // A missing folder is treated as already deleted.
            if (!Directory.Exists(folderPath))
            {
                return;
            }

            try
            {
                var files = Directory.GetFiles(folderPath);
                var directories = Directory.GetDirectories(folderPath);

                foreach (var file in files)
                {
                    File.Delete(file);
                }
                // Files go first, then each subfolder recursively, so the folder is empty when the
                // non-recursive Directory.Delete runs.
                foreach (var directory in directories)
                {
                    DeleteDirectory(directory);
                }

                Directory.Delete(folderPath);
            }
            catch (Exception ex)
            {
                // The error is only logged, not rethrown, so a partly deleted tree shows up only
                // in the log.
                DI.Resolve<NLog.ILogger>()
                  .Error(ex,
                      $"Error deleting directory '{folderPath}'.");
            }
        }

        public static List<string> GetTifFilePathsForId(string dir, string id)
        {
            try
            {
                var directoryInfo = new DirectoryInfo(dir);
                // Only the top level of dir is searched. Files are ordered by creation time,
                // oldest first, and kept when their name contains id followed by '_TIF' anywhere,
                // matched case-sensitively.
                return directoryInfo
                    .GetFiles()
                    .OrderBy(p => p.CreationTime)
                    .ToArray()
                    .Where(file => file.Name.Contains(id + "_TIF"))
                    .Select(file => file.FullName)
                    .ToList();
            }
            catch (Exception ex)
            {
                DI.Resolve<NLog.ILogger>()
                  .Error(ex,
                      $"Error getting tif file path for id '{id}' in '{dir}'.");
                throw;
            }
        }

        /// <summary>
        /// Checks run in order, so the first invalid argument is the one reported.
        /// </summary>
        private static void Validate(byte[] fileBytes, string rootDir, string subDir, string fileName)
        {
            if (fileBytes == null)
                throw new ArgumentNullException("fileBytes was null.");
            if (string.IsNullOrEmpty(rootDir))
                throw new ArgumentNullException("rootDir was null or empty.");
            if (string.IsNullOrWhiteSpace(subDir))
                throw new ArgumentNullException("subDir was null or empty.");
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName was null or empty.");
        }

        private static void Validate(byte[] fileBytes, string filePath)
        {
            if (fileBytes == null)
                throw new ArgumentNullException("fileBytes was null.");
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException("filePath was null or empty.");
        }
    }
}
