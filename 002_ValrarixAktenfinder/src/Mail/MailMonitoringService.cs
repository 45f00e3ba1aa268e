using Newtonsoft.Json;
using NLog;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.Outlook;
using Valrarix.Aktenfinder.UI;
using Valrarix.Aktenfinder.Views.Login;
using Valrarix.Components.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Outlook;

namespace Valrarix.Aktenfinder.Mail
{
    /// <summary>
    /// Class for Processing Mails opening and sending. Processing only takes place if user is logged in, hook installed
    /// and stores are monitored. Mails will be queued.
    /// </summary>
    public class MailMonitoringService
    {
        /// <summary>
        /// Runs before Outlook sends the mail. Stamps the client id and smartmail id on the item,
        /// so the copy in the Sent folder can be traced to this device. Only stores monitored for
        /// ThisDevice are handled.
        /// </summary>
        public static void MailOnSend(object item, ref bool cancel)
        {
            try
            {
                MailItem currentMailItem = item as MailItem;
                if (currentMailItem != null)
                {
                    if (!OutlookStoreService.IsStoreOfMailItemSenderMonitored(currentMailItem, MonitorSetting.ThisDevice))
                    {
                        DI.Resolve<ILogger>().Info($"Onsend mail '{currentMailItem.Subject}' is not monitored (ThisDevice) and not being processed.");
                        return;
                    }
                    if (!LoginViewModel.Instance.IsLoggedIn)
                    {
                        DI.Resolve<ILogger>().Info($"Onsend mail '{currentMailItem.Subject}' is not added to queue because user is not logged in.");
                        return;    
                    }

                    // The client id goes on first. Both ids are written and saved before the item
                    // leaves the outbox, so the Sent copy carries them.
                    MailService.AddSmartmailClientIdToMailItem(currentMailItem);
                    MailService.AddSmartmailIdToMailItem(currentMailItem);
                    // Queued by smartmail id, not by hash; GetMailItemsInFoldersByIds matches it
                    // via GetSmartmailId.
                    MailTransferQueueItem queueItem = new MailTransferQueueItem
                    {
                        Id = currentMailItem.GetSmartmailId(),
                        IsHash = false
                    };
                    MailTransferDialogQueue.Add(queueItem);
                    DI.Resolve<ILogger>().Info($"Onsend mail '{currentMailItem.Subject}' of monitored store (ThisDevice) with Smartmail id '{queueItem.Id}' added to queue.");
                }
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, "Error processing mailItem during OnSend event.");
            }
        }

        /// <summary>
        /// Called when NameSpace.Sent Folder add item event occurs.
        /// AppointmentItem is of type MAPI.MessageClass = "IPM.Appointment"
        /// </summary>
        /// <param name="item"></param>
        public void SentMailsFolderItemAdded(object item)
        {
            // Handles Sent folder additions. Mails from ThisDevice stores were already queued in
            // MailOnSend; here only AllDevices stores are queued, by hash.
            try
            {
                MailItem currentMailItem = item as MailItem;
                if (currentMailItem != null)
                {
                    //Check if stores with setting this device are monitored if mail has been sent from this device
                    bool isMonitoredLocallyAndFromThisDevice = IsMailItemFromThisDeviceAndMonitored(currentMailItem);

                    //Check if stores with setting all devices are monitored
                    bool isMonitoredForAllDevices = OutlookStoreService.IsStoreOfMailItemSenderMonitored(currentMailItem, MonitorSetting.AllDevices);
                    // Mails that have no client id or carry another device's id count only through
                    // an AllDevices monitored store.
                    if (!isMonitoredLocallyAndFromThisDevice && !isMonitoredForAllDevices)
                    {
                        DI.Resolve<ILogger>().Info($"Sent mail '{currentMailItem.Subject}' ('{currentMailItem.GetMailItemIdentifier()}') is not monitored for ThisDevice and AllDevices and not being processed.");
                        return;
                    }
                    if (!LoginViewModel.Instance.IsLoggedIn)
                    {
                        DI.Resolve<ILogger>().Info($"Sent mail '{currentMailItem.Subject}' is not added to queue because user is not logged in.");
                        return;
                    }

                    // Mails that have been sent from this device are added as hashing with smartmail client id, so that the transfer dialog can find them before Outlook can send(!) them for AllDevices case
                    if (isMonitoredForAllDevices)
                    {
                        MailTransferQueueItem queueItem = new MailTransferQueueItem
                        {
                            Id = currentMailItem.GetMailItemIdentifier(),
                            IsHash = true
                        };
                        MailTransferDialogQueue.Add(queueItem);
                        DI.Resolve<ILogger>().Info($"Sent mail '{currentMailItem.Subject}' of monitored store (AllDevices) with hash '{queueItem.Id}' added to queue.");
                    }

                    //Call Mail Transfer Dailog afterwards if the user is logged in and the store of the sender of this mailitem is 
                    //monitored and the current window is not a dialog
                    ViewManager.ShowMailTransferDialogView();
                }
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, "Error processing mailItem that has been added to sent folder.");
            }
        }

        private bool IsMailItemFromThisDeviceAndMonitored(MailItem mailItem)
        {
            string smartmailClientIdOfMailItem = mailItem.GetSmartmailClientId();
            // A missing client id never counts as this device.
            bool result = !string.IsNullOrWhiteSpace(smartmailClientIdOfMailItem)
                          && smartmailClientIdOfMailItem == SmartmailClientIdService.Instance.ClientId;
            if(!result)
            {
                DI.Resolve<ILogger>().Info($"MailItem '{mailItem.Subject}' with smartmail client id '{smartmailClientIdOfMailItem}' is not sent from this device (Smartmail client id = " + SmartmailClientIdService.Instance.ClientId);
            }
            return result;
        }

        /// <summary>
        /// Called when user has logged in. Adds mails sent since last login to queue instead of opening mail view directly.
        /// </summary>
        public static async Task<bool> ProcessSentMailsSinceLastLogin()
        {
            try
            {
                // With no last-check date nothing is queued, and false is returned.
                DateTime? lastCheck = await MailImportHistoryService.GetLastCheckedMailDate();
                if (lastCheck != null)
                {
                    List<OutlookStore> outlookStores = OutlookStoreService.GetOutlookStores(MonitorSetting.AllDevices);
                    if (outlookStores.Count == 0)
                    {
                        return false;
                    }
                    List<MAPIFolder> folders = new List<MAPIFolder>();
                    foreach(OutlookStore store in outlookStores)
                    {
                        OlDefaultFolders sentFolderType = OlDefaultFolders.olFolderSentMail;
                        Microsoft.Office.Interop.Outlook.MAPIFolder folderSender = store.GetDefaultFolder(sentFolderType);
                        if(folderSender != null)
                        {
                            folders.Add(folderSender);
                        }
                    }
                    //Get all mails of sent folders
                    List<string> mailIds = new List<string>();
                    foreach(MAPIFolder folder in folders)
                    {
                        // Reads each sent folder from the last check until now, by identifier
                        // hash.
                        List<string> mailIdsSentFolder = MailService.GetMailIdsForMailItemsInFolder(folder, lastCheck, DateTime.Now);
                        mailIds.AddRange(mailIdsSentFolder);
                    }
                    DI.Resolve<ILogger>().Info($"Mails of monitored stores since last login: {mailIds.Count}");

                    // Get not yet imported ids from all mails from this device
                    mailIds = await MailImportHistoryService.GetNotImportedMailIds(mailIds);
                    List<MailTransferQueueItem> queueItems = new List<MailTransferQueueItem>();
                    foreach(string mailId in mailIds)
                    {
                        queueItems.Add(new MailTransferQueueItem
                        {
                            Id = mailId,
                            IsHash = true
                        });
                    }

                    if(queueItems.Count > 0)
                    {
                        // The queue is replaced, not extended, so items queued earlier in the
                        // session are dropped whenever there is something new.
                        MailTransferDialogQueue.Clear();
                        MailTransferDialogQueue.AddRange(queueItems);
                        DI.Resolve<ILogger>().Info($"Sent mails since last login of monitored stores added to queue: {queueItems.Count}");
                        return true;
                    }

                    return false;
                }
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, "Error processing sent mails since last login.");
                return false;
            }

            return false;
        }
    }
}
