using NLog;
using Valrarix.Aktenfinder.Api;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Aktenfinder.Util;
using Valrarix.Components.DependencyInjection;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Aktenfinder.Update
{
    /// <summary>
    /// Keeps the add-in at the version the back end hands out. The autoupdater (003) installs the
    /// newest zip in %AppData%\WM Smartmail\Files\AddinUpdate into the "Addin" folder beside its
    /// own folder, once Outlook is closed.
    /// </summary>
    public class UpdateService
    {
        private const string AutoupdaterExeName = "Valrarix.Aktenfinder.Autoupdater.exe";

        /// <summary>
        /// True when the add-in is up to date and may go on. False when an update is needed: it was
        /// declined, or it was started and Outlook is closing. Null when the check or the update
        /// failed.
        /// </summary>
        public async Task<bool?> CheckForUpdates()
        {
            var apiCall = new ApiCall(new HttpClient());
            var addinVersion = Assembly.GetExecutingAssembly().GetName().Version;

            var versionResponse = await apiCall.GetMinAddinVersion();
            if (versionResponse.Status != HttpStatusCode.OK)
            {
                ShowMessage(string.Format(Constants.UpdateService_Message_FailedToFetchUpdateInfo, Constants.Labels_Addin, versionResponse.Error?.Message ?? versionResponse.Status.ToString()));
                return null;
            }

            if (versionResponse.Result == null || addinVersion >= versionResponse.Result)
            {
                return true;
            }

            DI.Resolve<ILogger>().Info($"Add-in version {addinVersion} is older than the server's {versionResponse.Result}.");
            var message = string.Format(Constants.UpdateService_Message_NewVersionAvailable, Constants.Labels_Addin, addinVersion, "Valrarix Application Server", versionResponse.Result);
            if (MessageBox.Show(message, Constants.Labels_Addin, MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return false;
            }

            try
            {
                var updateResponse = await apiCall.UpdateAddin();
                if (updateResponse.Status != HttpStatusCode.OK)
                {
                    ShowMessage(string.Format(Constants.UpdateService_Message_FailedToFetchUpdateFromServer, Constants.Labels_Addin, updateResponse.Error?.Message ?? updateResponse.Status.ToString()));
                    return null;
                }

                SaveAddinUpdate(updateResponse.Result);
            }
            catch (Exception ex)
            {
                DI.Resolve<ILogger>().Error(ex, "Error downloading the add-in update.");
                ShowMessage(string.Format(Constants.UpdateService_Message_UpdateFailed, ex.Message));
                return null;
            }

            if (MessageBox.Show(Constants.UpdateService_Message_CloseOutlookWarning, Constants.Labels_Addin, MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return false;
            }

            try
            {
                Process.Start(GetAutoupdaterExePath());
            }
            catch (Exception ex)
            {
                DI.Resolve<ILogger>().Error(ex, "Error starting the autoupdater.");
                ShowMessage(string.Format(Constants.UpdateService_Message_AutoupdaterFailedLaunch, ex.Message));
                return null;
            }

            // The add-in runs inside Outlook, so closing this process's main window closes Outlook;
            // the autoupdater waits for that.
            if (!Process.GetCurrentProcess().CloseMainWindow())
            {
                ShowMessage(Constants.UpdateService_Message_FailedToCloseOutlook);
            }

            return false;
        }

        /// <summary>
        /// Writes the zip under its server file name where the autoupdater takes the newest file
        /// from, and returns its path.
        /// </summary>
        internal static string SaveAddinUpdate(AddinUpdate addinUpdate)
        {
            var path = FileHelper.SaveByteArrayToFile(addinUpdate.Data, Path.Combine(GetAddinUpdateDir(), Path.GetFileName(addinUpdate.FileName)), returnSavedPath: true);
            DI.Resolve<ILogger>().Info($"Add-in update {addinUpdate.Version} saved to '{path}'.");
            return path;
        }

        internal static string GetAddinUpdateDir()
        {
            return Path.Combine(DirectoryHelper.GetFileDir(), "AddinUpdate");
        }

        /// <summary>
        /// The autoupdater installs into the "Addin" folder beside its own, so it sits in the
        /// "Autoupdater" folder beside the add-in's.
        /// </summary>
        private static string GetAutoupdaterExePath()
        {
            return Path.Combine(Path.GetDirectoryName(DirectoryHelper.GetAddinDir()), "Autoupdater", AutoupdaterExeName);
        }

        private static void ShowMessage(string message)
        {
            DI.Resolve<ILogger>().Error(message);
            MessageBox.Show(message, Constants.Labels_Addin, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
