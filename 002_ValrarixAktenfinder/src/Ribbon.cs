using Microsoft.Office.Interop.Outlook;
using NLog;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Mail;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.UI;
using Valrarix.Aktenfinder.Views.Login;
using Valrarix.Aktenfinder.Views.TransferDialog;
using Valrarix.Components.DependencyInjection;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Exception = System.Exception;

namespace Valrarix.Aktenfinder
{
    /// <summary>
    /// The add-in's ribbon group with the transfer and the settings button. Outlook calls the
    /// handlers with the window the button was clicked in: an Explorer (its selected mails) or an
    /// Inspector (its opened mail).
    /// </summary>
    public class Ribbon
    {
        /// <summary>
        /// From this number of selected mails on, the user is asked before they are read.
        /// </summary>
        private const int ManyMailsCount = 20;

        public void BtnTransfer_Click(object context)
        {
            try
            {
                var selectionType = context is Inspector ? MailSelectionType.OpenedMail : MailSelectionType.SelectedMails;
                var mailItems = GetMailItems(context, selectionType);
                if (mailItems.Count == 0)
                {
                    MessageBox.Show(Constants.Ribbon_Message_NoMailSelectedForImport, Constants.Labels_Addin, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                if (mailItems.Count >= ManyMailsCount && MessageBox.Show(Constants.Ribbon_Message_ManyMailsPerformanceWarning, Constants.Labels_Addin, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                {
                    return;
                }

                List<Email> mails = MailMapper.MailItemsToModel(mailItems);
                if (TransferDialogView.IsOpen && ViewManager.TransferDialogView != null)
                {
                    ViewManager.TransferDialogView.Transfer(mails);
                    ViewManager.TransferDialogView.Activate();
                }
                else
                {
                    // The dialog checks the login itself; a login made by that check is a new one.
                    var isNewLogin = !LoginViewModel.Instance.IsLoggedIn;
                    var transferDialogView = new TransferDialogView(mails, isNewLogin);
                    if (TransferDialogView.IsOpen)
                    {
                        ViewManager.TransferDialogView = transferDialogView;
                        transferDialogView.Show();
                    }
                }
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, "Error transferring the mails to the transfer dialog.");
                MessageBox.Show("Während der Übergabe der E-Mail(s) an WM Smartmail ist ein unbekannter Fehler aufgetreten.", Constants.Labels_Addin);
            }
        }

        public void BtnSettings_Click(object context)
        {
            ViewManager.ShowSettingsView();
        }

        private static List<MailItem> GetMailItems(object context, MailSelectionType selectionType)
        {
            if (selectionType == MailSelectionType.OpenedMail)
            {
                return ((Inspector)context).CurrentItem is MailItem openedMail ? new List<MailItem> { openedMail } : new List<MailItem>();
            }

            return ((Explorer)context).Selection.OfType<MailItem>().ToList();
        }
    }
}
