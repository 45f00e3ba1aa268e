/*
 * Collects sent mails that wait for import and hands them to the transfer dialog. On load it reads
 * the Sent Items folder of each monitored store, resolves the queued ids and hashes there, merges
 * the result with mails left in MailItemQueue, drops those already imported and lists the rest;
 * both queues are emptied on the way. Transfer adds the mails to an open transfer dialog or opens
 * a new one, and if neither works the mails go back into MailItemQueue. When nothing is left to
 * import, or after a successful transfer, the last checked mail date is updated and the dialog
 * closes.
 */
using Microsoft.Office.Interop.Outlook;
using NLog;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Mail;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.Outlook;
using Valrarix.Aktenfinder.UI;
using Valrarix.Aktenfinder.Views.TransferDialog;
using Valrarix.Components.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Exception = System.Exception;

namespace Valrarix.Aktenfinder.Views.CustomDialogs
{
    /// <summary>
    /// Offers the queued sent mails of the monitored stores for import. The queue holds ids and
    /// hashes; they are looked up in the Sent Items folders, the mails already imported are left
    /// out, and the rest go to the transfer dialog. Mails that cannot be handed over are kept in
    /// MailItemQueue and offered again the next time.
    /// </summary>
    public partial class MailTransferDialogView
    {
        /// <summary>
        /// The mails shown in the list and handed over by ClickTransfer; empty until Window_Loaded
        /// has filled it.
        /// </summary>
        private List<MailItem> _mailItems = new List<MailItem>();
        /// <summary>
        /// Set in Window_Closed so the delayed close after five seconds does not close a window the
        /// user already closed.
        /// </summary>
        private bool _isClosed;

        public MailTransferDialogView()
        {
            ThemeHelper.SetFallback(this);
            InitializeComponent();
            ThemeHelper.SetTheme(this, false);
            ThemeHelper.SetBorder(this);
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            progressBar.Show("Suche versendete E-Mails...");
            try
            {
                // Stores monitored for this device and for all devices both count; stores without
                // a Sent Items folder are skipped.
                var folders = OutlookStoreService.GetOutlookStores(MonitorSetting.ThisDevice)
                    .Concat(OutlookStoreService.GetOutlookStores(MonitorSetting.AllDevices))
                    .Select(store => store.GetDefaultFolder(OlDefaultFolders.olFolderSentMail))
                    .Where(folder => folder != null)
                    .ToList();
                var queuedItems = MailTransferDialogQueue.GetAll().ToList();
                // The queue is emptied right after reading, so from here on its entries exist only
                // in queuedItems.
                MailTransferDialogQueue.Clear();

                // Outlook's objects are used on the thread that owns them.
                var response = MailService.GetMailItemsInFoldersByIds(folders, queuedItems);
                if (!response.IsSuccess)
                {
                    notificationArea.ShowNotification(response.Error, NotificationType.Error);
                }

                var mailItems = MailItemQueue.GetQueuedItems().ToList();
                MailItemQueue.Clear();
                // Mails left over from an earlier failed transfer come first; mails found by id
                // are appended, skipping those the list already contains.
                mailItems.AddRange(response.Result.Where(mailItem => !mailItems.Contains(mailItem)));

                // The import history leaves out mails already imported; only the rest are listed
                // and transferred.
                _mailItems = await MailImportHistoryService.GetNotImportedMailItems(mailItems);
                boxMails.ItemsSource = _mailItems;
                progressBar.Hide();

                // Nothing left to import: the check date is moved on, a success notice is shown
                // and the dialog closes itself after five seconds unless the user closed it first.
                if (_mailItems.Count == 0)
                {
                    await UpdateLastCheckedMailDate();
                    notificationArea.ShowNotification(Constants.MailTransferDialogView_Notification_AllMailsAlreadyImported, NotificationType.Success);
                    await Task.Delay(TimeSpan.FromSeconds(5));
                    if (!_isClosed)
                    {
                        Close();
                    }
                    return;
                }

                // Enabled only here, once there are mails to transfer.
                btnTransfer.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // On any error the progress bar is hidden and the message shown, and the window
                // stays open.
                DI.Resolve<ILogger>().Error(ex, "Error getting the queued sent mails.");
                progressBar.Hide();
                notificationArea.ShowNotification(ex.Message, NotificationType.Error);
            }
        }

        private async void ClickTransfer(object sender, RoutedEventArgs e)
        {
            // Disabled at once so a second click cannot hand over the same mails again while this
            // transfer runs.
            btnTransfer.IsEnabled = false;
            var isTransferred = false;
            try
            {
                var mails = MailMapper.MailItemsToModel(_mailItems, areOutgoingMails: true);
                // An open transfer dialog takes the mails directly, and its Transfer result says
                // whether it accepted them.
                if (TransferDialogView.IsOpen && ViewManager.TransferDialogView != null)
                {
                    isTransferred = ViewManager.TransferDialogView.Transfer(mails);
                }
                else
                {
                    // The transfer dialog opens only for a logged-in user; otherwise its
                    // constructor opens the login window and IsOpen stays false.
                    var transferDialogView = new TransferDialogView(mails);
                    isTransferred = TransferDialogView.IsOpen;
                    if (isTransferred)
                    {
                        ViewManager.TransferDialogView = transferDialogView;
                        transferDialogView.Show();
                    }
                }
            }
            catch (Exception ex)
            {
                DI.Resolve<ILogger>().Error(ex, "Error transferring the sent mails.");
            }

            // A failure, thrown or reported, puts the mails back into MailItemQueue so the next
            // opening of this dialog offers them again.
            if (!isTransferred)
            {
                MailItemQueue.Add(_mailItems);
                notificationArea.ShowNotification(Constants.MailTransferDialogView_Notification_MailTransferFailed, NotificationType.Notice);
                return;
            }

            // The check date is updated only after a successful hand-over.
            await UpdateLastCheckedMailDate();
            Close();
        }

        /// <summary>
        /// The service logs a failure itself; the mails are handed over either way.
        /// </summary>
        private static async Task UpdateLastCheckedMailDate()
        {
            // Failures are swallowed so they never keep the dialog from closing after a transfer
            // or when nothing is left.
            try
            {
                await MailImportHistoryService.UpdateLastCheckedMailDate();
            }
            catch (Exception)
            {
            }
        }

        private void ClickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _isClosed = true;
            // ViewManager no longer holds this closed window.
            ViewManager.MailTransferDialogView = null;
        }
    }
}
