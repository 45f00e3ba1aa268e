/*
 * Manages the rename terms stored in the back end as key and value pairs. The first load and each
 * add, change and removal go through CallApi, which shows the progress bar, sends the request with
 * the cached JWT and on success replaces the list with the full answer, sorted by key. Which save
 * request is sent depends on _termToEdit, set by a row's edit button and cleared after a
 * successful save. Without CanModifyRenameTerms the editing controls are disabled, but the list is
 * still loaded.
 */
using NLog;
using Valrarix.Aktenfinder.Api;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.UI;
using Valrarix.Aktenfinder.UserControls;
using Valrarix.Aktenfinder.Util;
using Valrarix.Components.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Aktenfinder.Views.CustomDialogs
{
    /// <summary>
    /// Lists the rename terms (Vorlagen) of the back end and adds, changes and removes them. The
    /// edit button of a row loads it into the fields, and saving then replaces that term; without
    /// a loaded row saving adds a new one. Changes need the right CanModifyRenameTerms.
    /// </summary>
    public partial class RenameTermsDialogView
    {
        /// <summary>
        /// The term loaded by the edit button, with its stored key and value; null means Save adds
        /// a new term instead of replacing one.
        /// </summary>
        private KeyValuePair<string, string>? _termToEdit;

        public RenameTermsDialogView()
        {
            ThemeHelper.SetFallback(this);
            InitializeComponent();
            ThemeHelper.SetTheme(this, false);
            ThemeHelper.SetBorder(this);
            DataContext = new EditButtonDataContext();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The check runs before loading, so the list is shown either way but cannot be changed
            // without the right.
            if (!Properties.Settings.Default.CanModifyRenameTerms)
            {
                gridEdit.IsEnabled = false;
                btnSave.IsEnabled = false;
                btnRemove.IsEnabled = false;
                notificationArea.ShowNotification(Constants.RenameTermsDialogView_Notification_NoRightsToModify, NotificationType.Notice);
            }

            await CallApi(apiCall => apiCall.GetAllRenameTerms(TokenCache.GetJwt()));
        }

        private void EditTerm_Click(object sender, EventArgs e)
        {
            // The row's DataContext is the term it shows; any other context is ignored and the
            // fields stay as they are.
            if (((FrameworkElement)sender).DataContext is KeyValuePair<string, string> term)
            {
                _termToEdit = term;
                txtKey.Text = term.Key;
                txtValue.Text = term.Value;
            }
        }

        private async void ClickSave(object sender, RoutedEventArgs e)
        {
            var newTerm = new KeyValuePair<string, string>(txtKey.Text.Trim(), txtValue.Text.Trim());
            // Both parts are trimmed first; a blank key sends no request and shows no message,
            // while a blank value is allowed.
            if (string.IsNullOrWhiteSpace(newTerm.Key))
            {
                return;
            }

            bool isSaved;
            if (_termToEdit.HasValue)
            {
                // The stored pair goes along with the new one, since the edited fields may hold a
                // different key than the term being replaced.
                var request = new RenameTermUpdateRequest { OldKeyValuePair = _termToEdit.Value, NewKeyValuePair = newTerm };
                isSaved = await CallApi(apiCall => apiCall.RenameRenameTerm(TokenCache.GetJwt(), request));
            }
            else
            {
                isSaved = await CallApi(apiCall => apiCall.AddRenameTerm(TokenCache.GetJwt(), newTerm));
            }

            // Fields and edit state are cleared only on success, so a failed save keeps the input
            // for another try.
            if (isSaved)
            {
                _termToEdit = null;
                txtKey.Clear();
                txtValue.Clear();
            }
        }

        private async void ClickRemove(object sender, RoutedEventArgs e)
        {
            // Removal goes by key only and uses the list selection, not the edit fields; with
            // nothing selected nothing is sent.
            if (lstRenameTerms.SelectedItem is KeyValuePair<string, string> term)
            {
                await CallApi(apiCall => apiCall.RemoveRenameTerm(TokenCache.GetJwt(), term.Key));
            }
        }

        private void ClickClose(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Every call answers with all terms, which replace the list. Returns whether it succeeded.
        /// </summary>
        private async Task<bool> CallApi(Func<ApiCall, Task<RenameTermsResponse>> call)
        {
            progressBar.Show("Lade Vorlagen...");
            try
            {
                // Each call builds a new ApiCall with its own HttpClient.
                var response = await call(new ApiCall(new HttpClient()));
                // Any status other than 200 OK counts as a failure and leaves the list as it was.
                if (response.Status != HttpStatusCode.OK)
                {
                    notificationArea.ShowNotification(string.Format(Constants.TransferDialogView_Notification_ApiCallError, response.GetErrorMessage()), NotificationType.Error);
                    return false;
                }

                // The answer holds all terms, so it replaces the whole list rather than one row;
                // sorting by key gives the same order after every call.
                lstRenameTerms.ItemsSource = response.Result.OrderBy(term => term.Key).ToList();
                return true;
            }
            catch (Exception ex)
            {
                DI.Resolve<ILogger>().Error(ex, "Error calling the rename terms of the back end.");
                notificationArea.ShowNotification(string.Format(Constants.TransferDialogView_Notification_ApiCallError, ex.Message), NotificationType.Error);
                return false;
            }
            finally
            {
                // The progress bar is hidden again on success, failure and exception alike.
                progressBar.Hide();
            }
        }
    }
}
