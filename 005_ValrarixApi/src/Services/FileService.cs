/*
 * Reads every *.log file in the application log directory and returns each file's bytes with its
 * name; any failure is logged and rethrown to the caller.
 */
using System.IO;
using Valrarix.Api.Util;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Components.DependencyInjection;

namespace Valrarix.Api.Services;
public class FileService
{
    public List<Tuple<byte[], string>> GetLogFiles()
    {
        try
        {
            var appLogFileDir = PathHelper.GetLogDir();
            // Both the log directory and FileDir must be non-blank, and FileDir is passed along
            // for reading each log file; a directory without .log files yields an empty list.
            if (string.IsNullOrWhiteSpace(appLogFileDir))
            {
                throw new DirectoryNotFoundException("Application server log file dir not found.");
            }

            var logs = new List<Tuple<byte[], string>>(); 
            var fileDir = PathHelper.FileDir;

            if (string.IsNullOrWhiteSpace(fileDir))
            {
                throw new DirectoryNotFoundException("File dir not found.");
            }

            var directoryInfo = new DirectoryInfo(appLogFileDir);
            var logFiles = directoryInfo.GetFiles("*.log");

            foreach (var logFile in logFiles)
            {
                var fileContent = FileHelper.CreateByteArrayForFileInUse(logFile.FullName, fileDir);
                var filename = logFile.Name;
                logs.Add(new Tuple<byte[], string>(fileContent, filename));
            }

            return logs; 
        }
        catch (Exception e)
        {
            DI.Resolve<ILogger>().Error(e, "Error getting application log files.");
            throw;
        }
    }
}
