using NLog;
using NLog.Targets;
using Valrarix.Aktenfinder.Api;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Aktenfinder.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Aktenfinder.Views.Settings
{
    /// <summary>
    /// Sends the add-in's log files to the server, which adds its own and returns all of them as
    /// one zip archive, labelled "ZIP" in the result.
    /// </summary>
    public class LogDownloadService
    {
        public async Task<SaveLogFilesResult> GetLogFiles()
        {
            var apiCall = new ApiCall(new HttpClient());
            var response = await apiCall.GetLogFilesZip(TokenCache.GetJwt(), GetAddinLogFiles());
            if (response.Status != HttpStatusCode.OK)
            {
                return new SaveLogFilesResult
                {
                    IsSuccess = false,
                    Error = new Error { Message = response.GetErrorMessage() }
                };
            }

            return new SaveLogFilesResult
            {
                IsSuccess = true,
                Result = new List<Tuple<byte[], string>> { new Tuple<byte[], string>(response.Result, "ZIP") }
            };
        }

        /// <summary>
        /// The files beside the current file of each NLog file target, with its extension. They
        /// are read through a copy in the Files folder, because NLog keeps the current one open.
        /// </summary>
        private static List<Tuple<byte[], string>> GetAddinLogFiles()
        {
            var logFiles = new List<Tuple<byte[], string>>();
            var fileTargets = LogManager.Configuration?.AllTargets.OfType<FileTarget>() ?? Enumerable.Empty<FileTarget>();
            var paths = new List<string>();
            foreach (var fileTarget in fileTargets)
            {
                var currentFile = Path.GetFullPath(fileTarget.FileName.Render(LogEventInfo.CreateNullEvent()));
                var logDir = Path.GetDirectoryName(currentFile);
                if (Directory.Exists(logDir))
                {
                    paths.AddRange(Directory.GetFiles(logDir, "*" + Path.GetExtension(currentFile)));
                }
            }

            var tempDir = DirectoryHelper.GetFileDir();
            Directory.CreateDirectory(tempDir);
            foreach (var path in paths.Distinct())
            {
                // The server adds its own logs to the same archive, so the add-in's go into a
                // folder of their own.
                logFiles.Add(new Tuple<byte[], string>(FileHelper.CreateByteArrayForFileInUse(path, tempDir), "WM Smartmail/" + Path.GetFileName(path)));
            }

            return logFiles;
        }
    }
}
