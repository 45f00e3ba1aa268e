/*
 * Opens dossiers in two desktop applications, given by the WinMacs and InsoMacs executable paths,
 * by starting processes. Dossiers are split by type into one list per application. For each
 * non-empty list, the application is started with the dossiers as arguments if it is not running
 * in the current session; otherwise a DdeCaller helper is run and its exit code is mapped to a
 * result. Each application's result is written into one shared response object, and HandleErrors
 * then sets its overall success flag. Exceptions are caught and logged, not passed to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using NLog;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Models;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using Valrarix.DataTransfer.Enums;
using Valrarix.DataTransfer.Models;
using Error = Valrarix.DataTransfer.Models.Error;

namespace Valrarix.Aktenfinder.Util
{
    public class DdeDossierClient
    {
        private readonly string _winmacsFullPath;
        private readonly string _insomacsFullPath;

        public DdeDossierClient(string winmacsFullPath, string insomacsFullPath)
        {
            _winmacsFullPath = winmacsFullPath;
            _insomacsFullPath = insomacsFullPath;
        }

        public OpenDossierInAppResponse OpenDossiers(string user, string password, List<Dossier> dossiers)
        {
            var result = new OpenDossierInAppResponse();

            try
            {
                // The password is sent Base64-encoded from its UTF-8 bytes; for example, "abc"
                // becomes "YWJj". A null or empty password becomes an empty string.
                string pwEncoded = password.IsNullOrEmpty() ? "" : Convert.ToBase64String(Encoding.UTF8.GetBytes(password));

                // Hauptakte and KarteiMitHA dossiers go to WinMacs and Insolvenzakte dossiers to
                // InsoMacs. Dossiers of any other type are in neither list and are not opened.
                var dossiersWinMacs = dossiers.Where(x => x.Type == DossierType.Hauptakte || x.Type == DossierType.KarteiMitHA).ToList();
                var dossiersInsoMacs = dossiers.Where(x => x.Type == DossierType.Insolvenzakte).ToList();

                // The WinMacs call runs first, so if it throws, the InsoMacs result is never set.
                OpenDossiers(result, dossiersWinMacs, user, pwEncoded, _winmacsFullPath, RagProduct.WinMacs);
                OpenDossiers(result, dossiersInsoMacs, user, pwEncoded, _insomacsFullPath, RagProduct.InsoMacs);

                HandleErrors(result);

                return result;
            }
            catch (Exception e)
            {
                // Whatever results were set before the failure are logged and returned, and
                // HandleErrors does not set IsSuccess on this path.
                DI.Resolve<ILogger>().Error(e, $"Error opening dossiers in apps: WinMACS: {result.WinMacsResult}, InsoMACS: {result.InsoMacsResult}");
                return result;
            }
        }

        private static void OpenDossiers(OpenDossierInAppResponse response, List<Dossier> dossiers, string user, string pwEncoded,
            string pathToExe, RagProduct product)
        {
            var result = OpenDossierInAppResult.Unknown;

            // An empty list starts no process and gives NoDossiers, which HandleErrors treats as
            // success.
            if (dossiers.Any())
            {
                // If the app is not running, we have to start it via command line interface and enter dossiers as arguments.
                if (!ProcessExists(pathToExe))
                {
                    string cmdArgsStart = GetCommandArgs(user, pwEncoded, dossiers, false);
                    // The process is not waited for, so the result only shows whether it could be
                    // started.
                    result = CreateProcess(pathToExe, cmdArgsStart, false);
                }
                // If the app is already running, we have to call the DdeCaller.
                else
                {
                    string cmdArgsDde = GetCommandArgs(user, pwEncoded, dossiers, true);
                    // The DdeCaller is waited for, and its exit code decides the result.
                    result = CreateProcess(DirectoryHelper.GetDdeCallerExePath(), cmdArgsDde, true);
                }
            }
            else
            {
                result = OpenDossierInAppResult.NoDossiers;
            }

            switch (product)
            {
                case RagProduct.WinMacs:
                    response.WinMacsResult = result;
                    break;
                case RagProduct.InsoMacs:
                    response.InsoMacsResult = result;
                    break;
                // Any other product throws only after the process has already been launched; the
                // public OpenDossiers catches the exception.
                case RagProduct.Backup:
                default:
                    throw new InvalidOperationException("Product must be WinMACS or InsoMACS.");
            }
        }

        /// <summary>
        /// Both formats pass each dossier field as one comma-joined list, so positions line up: the
        /// i-th MasterArt, ReferenceNumber and NotaryPrefix belong to the same dossier. Example:
        /// two dossiers with MasterArt X and Y give A=X,Y in the running-app form and AKTENART=X,Y
        /// in the start form.
        /// </summary>
        private static string GetCommandArgs(string user, string pwEncoded, List<Dossier> dossiers, bool appIsRunning)
        {
            string result;

            if (appIsRunning)
            {
                string dossierStrings = QuoteArgument($@"A={string.Join(",", dossiers.Select(x => x.MasterArt))}") +
                                        " " + QuoteArgument($@"R={string.Join(",", dossiers.Select(x => x.ReferenceNumber))}") +
                                        " " + QuoteArgument($@"NP={string.Join(",", dossiers.Select(x => x.NotaryPrefix))}");

                result = $@"SHOWAKTENHISTORIE SenderApp=WMSmartmail {QuoteArgument($"U={user}")} {QuoteArgument($"PB={pwEncoded}")} {dossierStrings}";
            }
            else
            {
                string dossierStrings = QuoteArgument($@"AKTENART={string.Join(",", dossiers.Select(x => x.MasterArt))}") +
                                        " " + QuoteArgument($@"REGNR={string.Join(",", dossiers.Select(x => x.ReferenceNumber))}") +
                                        " " + QuoteArgument($@"NotaryPrefix={string.Join(",", dossiers.Select(x => x.NotaryPrefix))}");

                // The start form passes the command as M=SHOWAKTENHISTORIE after user and
                // password, while the running-app form puts the command first.
                result = $@"{QuoteArgument($"U={user}")} {QuoteArgument($"PB={pwEncoded}")} M=SHOWAKTENHISTORIE " +
                         $@"{dossierStrings} SenderApp=WMSmartmail APPLICATION=WMSmartmail";
            }
            
            return result;
        }

        /// <summary>
        /// Quotes one argument by the Windows command-line convention, so the launched program
        /// reads it back as a single argument. A non-empty argument with no space, tab, newline,
        /// vertical tab or quote is returned unchanged. An empty argument becomes two quote
        /// characters.
        /// </summary>
        private static string QuoteArgument(string arg)
        {
            if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
            {
                return arg;
            }

            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in arg)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                // Backslashes matter only before a quote. n backslashes followed by a quote become
                // 2n+1 backslashes and the quote; anywhere else they are kept as they are.
                // Example: a"b becomes "a\"b".
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                sb.Append(c);
                backslashes = 0;
            }

            // Trailing backslashes are doubled so that they do not escape the closing quote.
            // Example: C:\x y\ becomes "C:\x y\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        private static OpenDossierInAppResult CreateProcess(string pathToExe, string arguments, bool waitForExitCode)
        {
            try
            {
                // UseShellExecute is false, so the executable is run directly. The working
                // directory is the executable's folder, or empty when the path has no folder.
                var startInfo = new ProcessStartInfo
                {
                    FileName = pathToExe,
                    Arguments = arguments,
                    CreateNoWindow = false,
                    UseShellExecute = false,
                    RedirectStandardError = false,
                    WorkingDirectory = Path.GetDirectoryName(pathToExe) ?? "",
                    WindowStyle = ProcessWindowStyle.Normal
                };

                var proc = new Process {StartInfo = startInfo};
                bool success = proc.Start();

                if (waitForExitCode)
                {
                    // Blocks the calling thread until the helper exits.
                    proc.WaitForExit();
                    return GetErrorForExitCode(proc.ExitCode);
                }
                return success ? OpenDossierInAppResult.Success : OpenDossierInAppResult.ErrorCallingApp;
            }
            catch
            {
                // Any exception, such as a missing executable, maps to ErrorCreatingProcess.
                return OpenDossierInAppResult.ErrorCreatingProcess;
            }
        }

        /// <summary>
        /// Looks up processes by the executable's file name without extension; for example,
        /// C:\Apps\Tool.exe gives Tool. Only processes in the current process's session count, so
        /// an instance running in another user's session gives false.
        /// </summary>
        private static bool ProcessExists(string pathToExe)
        {
            string appName = Path.GetFileNameWithoutExtension(pathToExe);
            var processes = Process.GetProcessesByName(appName);

            return processes.Any(process => process.SessionId == Process.GetCurrentProcess().SessionId);
        }

        /// <summary>
        /// Groups of exit codes share one result; for example, 4, 40 and 44 all give Timeout. Any
        /// code not listed, such as 9, gives Unknown.
        /// </summary>
        private static OpenDossierInAppResult GetErrorForExitCode(int exitCode)
        {
            switch (exitCode)
            {
                case 0:
                    return OpenDossierInAppResult.Success;
                case 1:
                    return OpenDossierInAppResult.WrongParameters;
                case 11:
                    return OpenDossierInAppResult.BugInSource;
                case 2:
                case 20:
                case 22:
                    return OpenDossierInAppResult.ErrorCallingApp;
                case 3:
                case 30:
                case 33:
                    return OpenDossierInAppResult.CommandNotSent;
                case 4:
                case 40:
                case 44:
                    return OpenDossierInAppResult.Timeout;
                case 5:
                case 50:
                case 55:
                    return OpenDossierInAppResult.TaskFailed;
                case 6:
                case 60:
                case 66:
                    return OpenDossierInAppResult.ErrorDuringExecution;
                case 7:
                case 70:
                case 77:
                    return OpenDossierInAppResult.TaskIgnored;
            }

            return OpenDossierInAppResult.Unknown;
        }

        private static void HandleErrors(OpenDossierInAppResponse result)
        {
            // Each application counts as fine when it reported Success or NoDossiers; Unknown or
            // any error fails the whole response. Example: Success together with NoDossiers gives
            // true.
            result.IsSuccess =
                (result.WinMacsResult == OpenDossierInAppResult.Success || result.WinMacsResult == OpenDossierInAppResult.NoDossiers)
                &&
                (result.InsoMacsResult == OpenDossierInAppResult.Success || result.InsoMacsResult == OpenDossierInAppResult.NoDossiers);

            if (!result.IsSuccess)
            {
                DI.Resolve<ILogger>().Error($"Error opening dossiers in apps: WinMACS: {result.WinMacsResult}, InsoMACS: {result.InsoMacsResult}");
            }
        }
    }
}
