using Valrarix.Aktenfinder.UI;
using System.ComponentModel;
using System.Windows;

namespace Valrarix.Aktenfinder.Views.CustomDialogs
{
    /// <summary>
    /// Asks before "Importieren und löschen". DialogResult is true to go on and false to cancel;
    /// the choice not to ask again is stored only when the user goes on.
    /// </summary>
    public partial class ImportAndDeleteConfirmationDialogView
    {
        public ImportAndDeleteConfirmationDialogView()
        {
            ThemeHelper.SetFallback(this);
            InitializeComponent();
            ThemeHelper.SetTheme(this, false);
            ThemeHelper.SetBorder(this);
        }

        private void ClickConfirm(object sender, RoutedEventArgs e)
        {
            if (chkDontShowAgain.IsChecked == true)
            {
                Properties.Settings.Default.DontShowConfirmationDialogForImportAndDelete = true;
                Properties.Settings.Default.Save();
            }

            DialogResult = true;
        }

        private void ClickCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// The caller cancels only on an explicit false, so closing the window by its title bar
        /// must give false as well.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (DialogResult == null)
            {
                DialogResult = false;
            }
        }
    }
}
