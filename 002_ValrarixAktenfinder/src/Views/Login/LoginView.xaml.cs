/*
 * Logs a user in against the back end and, on success, saves the settings, caches the token and
 * marks the add-in as logged in before closing. The static IsOpen flag is set in the constructor
 * and cleared in Window_Closed. A failed login keeps the window open with a message, and on every
 * path the button and progress bar are restored.
 */
using NLog;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.UI;
using Valrarix.Aktenfinder.Util;
using Valrarix.Components.DependencyInjection;
using System;
using System.Net;
using System.Windows;

namespace Valrarix.Aktenfinder.Views.Login
{
    /// <summary>
    /// Interaktionslogik für LoginView.xaml
    /// </summary>
    public partial class LoginView
    {
        /// <summary>
        /// True from construction until the window is closed, so LoginHelper opens at most one.
        /// </summary>
        public static bool IsOpen { get; private set; }

        public LoginView()
        {
            // Set before anything else, so the flag is already true while the window is being
            // built.
            IsOpen = true;

            ThemeHelper.SetFallback(this);
            InitializeComponent();
            ThemeHelper.SetTheme(this, false);
            ThemeHelper.SetBorder(this);

            // The last saved user name and the remember-login choice are shown again.
            txtUserName.Text = Properties.Settings.Default.SavedUser;
            chkRememberLogin.IsChecked = Properties.Settings.Default.RememberLogin;
        }

        private async void Login_Click(object sender, RoutedEventArgs e)
        {
            var userName = txtUserName.Text.Trim();
            // Only the user name is required here; an empty password is passed on as it is.
            if (string.IsNullOrWhiteSpace(userName))
            {
                notificationArea.ShowNotification(Constants.LoginView_Notification_NoUser, NotificationType.Error);
                return;
            }

            // An earlier error is hidden and the button disabled so one click sends one request.
            notificationArea.HideNotification();
            btnLogin.IsEnabled = false;
            progressBar.Show("Anmelden...");
            try
            {
                var response = await LoginHelper.Login(userName, txtPassword.Password);
                if (response.Status != HttpStatusCode.OK)
                {
                    // 503 gets its own message; any other failure status shows the back end's
                    // error text.
                    var message = response.Status == HttpStatusCode.ServiceUnavailable
                        ? Constants.Notification_ServiceUnavailable
                        : string.Format(Constants.LoginView_Notification_LoginFailed, response.GetErrorMessage());
                    notificationArea.ShowNotification(message, NotificationType.Error);
                    // Logged with the user name and status only, not the password.
                    DI.Resolve<ILogger>().Info($"Login of user '{userName}' failed: {response.Status}");
                    return;
                }

                // SaveSettings reads RememberLogin to decide whether the password is stored.
                Properties.Settings.Default.RememberLogin = chkRememberLogin.IsChecked ?? false;
                // The token, user name and password from the response are saved; the token is also
                // cached for later API calls through TokenCache.
                SettingsService.SaveSettings(response.Token, response.UserName, response.UserPassword);
                TokenCache.SetJwt(response.Token);
                // Raises PropertyChanged on the shared LoginViewModel, so views bound to
                // IsLoggedIn update.
                LoginViewModel.Instance.IsLoggedIn = true;
                DI.Resolve<ILogger>().Info($"Logged in user '{userName}'.");

                // An open settings view is refreshed; the call is skipped when none is open.
                ViewManager.SettingsView?.Update(true);
                Close();
            }
            catch (Exception ex)
            {
                DI.Resolve<ILogger>().Error(ex, $"Error logging in user '{userName}'.");
                notificationArea.ShowNotification(string.Format(Constants.LoginView_Notification_LoginFailed, ex.Message), NotificationType.Error);
            }
            finally
            {
                progressBar.Hide();
                // Also runs after Close, resetting the button and progress bar on every path.
                btnLogin.IsEnabled = true;
            }
        }

        private void ClickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            IsOpen = false;
            // ViewManager no longer holds this closed window.
            ViewManager.LoginView = null;
        }
    }
}
