/*
 * Lets the user decide, for one attachment, whether a password-protected file is unlocked with a
 * password or kept protected, and writes that choice back into the attachment's EncryptionInfo.
 * The constructor fills the fields from the current state, the keep-protection checkbox switches
 * the password box and a notice, and Save checks the input before it sets DialogResult to true.
 * ClickSave is the only method here that writes to EncryptionInfo.
 */
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.UI;
using System.Windows;

namespace Valrarix.Aktenfinder.Views.CustomDialogs
{
    /// <summary>
    /// Sets how a password-protected attachment is imported: unlocked with the given password,
    /// or kept protected. Attachments found unprotected, or not checked yet, are only shown.
    /// </summary>
    public partial class EditAttachmentDialogView
    {
        /// <summary>
        /// The attachment whose EncryptionInfo properties are set directly, so the caller sees the
        /// new status and password through the same object.
        /// </summary>
        private readonly EmailAttachment _emailAttachment;

        public EditAttachmentDialogView(EmailAttachment emailAttachment)
        {
            _emailAttachment = emailAttachment;

            ThemeHelper.SetFallback(this);
            InitializeComponent();
            ThemeHelper.SetTheme(this, false);
            ThemeHelper.SetBorder(this);

            var encryptionInfo = emailAttachment.EncryptionInfo;
            txtAttachmentName.Text = emailAttachment.DisplayName;
            txtEncryptionStatus.Text = encryptionInfo.EncryptionStatusMessage;
            txtEncryptionStatus.Foreground = encryptionInfo.EncryptionStatusMessageForeground;
            // A missing password shows as an empty box, since the box is given an empty string
            // instead of null.
            txtPassword.Password = encryptionInfo.Password ?? string.Empty;
            // The box starts checked only if the user already chose to keep the protection;
            // checking it here also runs KeepProtection_Checked, which disables the password box
            // and shows the notice.
            chkKeepProtection.IsChecked = encryptionInfo.EncryptionStatus == EncryptionStatus.EncryptedAndUserChoseToNotUnlock;

            // NotEncrypted and Unknown leave the password panel and Save disabled, so the dialog
            // only shows the status.
            var canEdit = encryptionInfo.EncryptionStatus is not (EncryptionStatus.NotEncrypted or EncryptionStatus.Unknown);
            pnlPassword.IsEnabled = canEdit;
            btnSave.IsEnabled = canEdit;
        }

        private void KeepProtection_Checked(object sender, RoutedEventArgs e)
        {
            txtPassword.IsEnabled = false;
            notificationArea.ShowNotification(Constants.EditAttachmentDialogView_Notification_DoNotUnlockInfo, NotificationType.Notice);
        }

        private void KeepProtection_Unchecked(object sender, RoutedEventArgs e)
        {
            txtPassword.IsEnabled = true;
            notificationArea.HideNotification();
        }

        private void ClickSave(object sender, RoutedEventArgs e)
        {
            var encryptionInfo = _emailAttachment.EncryptionInfo;
            // Keeping the protection wins over any typed password, and the password is cleared so
            // none is kept for a file that stays locked.
            if (chkKeepProtection.IsChecked == true)
            {
                encryptionInfo.EncryptionStatus = EncryptionStatus.EncryptedAndUserChoseToNotUnlock;
                encryptionInfo.Password = null;
            }
            else if (string.IsNullOrEmpty(txtPassword.Password))
            {
                // Neither choice was made: the dialog stays open with an error and EncryptionInfo
                // is left unchanged.
                notificationArea.ShowNotification(Constants.EditAttachmentDialogView_Notification_NoPasswordProvided, NotificationType.Error);
                return;
            }
            else
            {
                encryptionInfo.EncryptionStatus = EncryptionStatus.EncryptedAndPasswordProvided;
                encryptionInfo.Password = txtPassword.Password;
            }

            // Setting DialogResult closes the modal dialog and tells the caller the choice was
            // saved.
            DialogResult = true;
        }
    }
}
