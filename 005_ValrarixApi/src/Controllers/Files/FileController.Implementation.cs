/*
 * Serves a POST that merges caller-sent files with the server's own log files into one zip and
 * returns the zip bytes. The zip is written to a uniquely named file in a Logs folder under the
 * shared file directory, read back into memory, and the folder is then emptied before the
 * response. Any failure, including a missing request body, is logged and answered with status 500
 * and a message carrying the exception text.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using NLog;
using Valrarix.Api.Services;
using Valrarix.Api.Util;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Components.DependencyInjection;
using Valrarix.DataTransfer.Models;
using System;
using System.Collections.Generic;
using System.IO;

namespace Valrarix.Api.Controllers.Files
{
    [ApiController]
    [ApiVersion("1")]
    public class FileController : ControllerBase
    {
        private readonly FileService _fileService;

        public FileController() 
        {
            if(_fileService == null)
            {
                _fileService = new FileService();
            }
        }

        [HttpPost("v1/files/logs")]
        public ActionResult DownloadApplicationServerLogs([FromBody] List<Tuple<byte[], string>> files)
        {
            try
            {
                var logFiles = _fileService.GetLogFiles();
                files.AddRange(logFiles);

                var dir = Path.Combine(PathHelper.FileDir, "Logs");
                // A new GUID name keeps this request's zip apart from other files in the same
                // folder.
                var path = Path.Combine(dir, Guid.NewGuid().ToString());
                Directory.CreateDirectory(dir);

                FileHelper.SaveFilesAsZip(files, path, "ZIP_PASSWORD_PLACEHOLDER");

                // The bytes must be read before the folder is cleared below, because clearing it
                // removes this zip as well.
                var zipData = FileHelper.CreateByteArrayForFile(path);
                FileHelper.DeleteAllFilesInDir(dir, false);

                return Ok(zipData);
            }
            catch (Exception ex)
            {
                var logger = DI.Resolve<ILogger>();
                logger.Log(LogLevel.Error, ex.ToString());
                return StatusCode(500, new Error { Message = "Beim Download der Application Server Log-Dateien ist ein server-interner Fehler aufgetreten. " + ex.Message });
            }
        }
    }
}
