/*
 * Collects the Outlook mails handed to it, lists them with their attachments in a tree, and
 * imports the chosen mails and attachments into dossiers through a backend API. The constructor
 * checks the login and registers the mails. It then starts Init on a background task. Init loads
 * notary prefixes, mailboxes and the separator cache, shows proposals for the first mail, and runs
 * the import-history and password checks. Selecting a tree item loads dossier proposals, which are
 * cached per mail. The user's choices of dossiers, category, target app, date and mailboxes are
 * written into each mail's ImportInformation. ImportMails validates the selection, builds and
 * sends DTOs through MailImportService, and marks the results. StopImport then resets the dossier
 * area and clears the shared import caches. UI work from background code goes through the
 * Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using AdonisUI.Controls;
using MailAnalyzer.Smartmail.ReferenceNumberDetector;
using Microsoft.Office.Interop.Outlook;
using NLog;
using Valrarix.Aktenfinder.Api;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Mail;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.MailImport;
using Valrarix.Aktenfinder.UI;
using Valrarix.Aktenfinder.Util;
using Valrarix.Aktenfinder.Views;
using Valrarix.Aktenfinder.Views.CustomDialogs;
using Valrarix.Aktenfinder.Views.Login;
using Valrarix.DataTransfer.Models;
using Valrarix.DataTransfer.Models.DTOs;
using Valrarix.Components.DependencyInjection;
using Valrarix.Aktenfinder.Tools;
using Image = System.Windows.Controls.Image;
using TextBox = System.Windows.Controls.TextBox;
using TreeView = System.Windows.Controls.TreeView;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;

namespace Valrarix.Aktenfinder.Views.TransferDialog
{
    public partial class TransferDialogView : AdonisWindow
    {
        /// <summary>
        /// Holds all bindable state for the window. CloseView sets it to null.
        /// </summary>
        private TransferDialogViewModel _transferDialogViewModel;
        /// <summary>
        /// Background initialization started by the constructor. IsClosingAllowed blocks closing
        /// while it still runs, and a null value counts as finished.
        /// </summary>
        private readonly Task TaskInit;

        /// <summary>
        /// Upper-case file extensions. IsImageType compares them to FileType with exact,
        /// case-sensitive equality.
        /// </summary>
        private readonly List<string> _imageTypes = new() { "JPG", "JPEG", "PNG", "TIFF", "TIF", "GIF", "BMP" };

        private readonly NotificationMessageService _notificationService = new();
        private readonly MailImportService _importService = new();
        private readonly AttachmentService _attachmentService = new();

        /// <summary>
        /// Extracts reference numbers from mail text for the dossier proposal request in
        /// GetDossiersForMail.
        /// </summary>
        private readonly ReferenceNumberDetector _referenceNumberDetector = new();

        /// <summary>
        /// Set to true once the login check passes in the constructor, and back to false at the end
        /// of CloseView.
        /// </summary>
        public static bool IsOpen { get; private set; }

        public TransferDialogView(List<Email> mails, bool isNewLogin = false)
        {
            // A null list is rejected. An empty list is allowed, but then SaveSelectedMails is
            // skipped.
            if (mails == null) throw new ArgumentNullException(nameof(mails));

            // if login is invalid - show login dialog
            if (!LoginHelper.CheckLogin())
            {
                // With a failed login the constructor stops before InitializeComponent and the
                // view model exist, and TaskInit stays null.
                return;
            }

            IsOpen = true;

            _transferDialogViewModel = new TransferDialogViewModel();
            DataContext = _transferDialogViewModel;

            // The theme helpers run around InitializeComponent, one before the controls exist and
            // two after.
            ThemeHelper.SetFallback(this);
            InitializeComponent();
            ThemeHelper.SetTheme(this, true);
            ThemeHelper.SetBorder(this);

            if (mails.Count > 0)
            {
                SaveSelectedMails(mails);
            }

            // bind TreeView
            treEmails.ItemsSource = _transferDialogViewModel.TransferredMails;

            // init
            TaskInit = Task.Run(() => Init(mails, isNewLogin));
        }

        /// <summary>
        /// The order matters. GetDossiersForMail reads the notary prefixes and the separator cache,
        /// so both must be loaded before ShowDossierResultsForFirstMail. This runs on a thread-pool
        /// thread, so each UI access inside the called methods goes through the Dispatcher.
        /// </summary>
        private async Task Init(List<Email> mails, bool isNewLogin)
        {
            SetTransferApp();
            SetDocumentCategories();

            await SetNotaryPrefixes();
            await SetScanMacsMailboxes();
            await InitializeReferenceNumberSeparatorCache();

            await ShowDossierResultsForFirstMail();
            await SetImportHistoryForMails(mails);

            await CheckSentMailsSinceLastLogin(isNewLogin);

            DeleteTempFiles();

            CheckMailAttachmentsForPasswordProtection(mails);
        }

        /// <summary>
        /// Runs on the UI thread because it reads treEmails. ProcessSelectedMail is async void, so
        /// InvokeAsync completes once that method reaches its first await, not once the proposals
        /// are shown.
        /// </summary>
        private async Task ShowDossierResultsForFirstMail()
        {
            await Dispatcher.InvokeAsync(() =>
            {
                // select first mail and process first mail -> show AKTENvorschläge
                ProcessSelectedMail((Email)treEmails.Items[0]);
                _transferDialogViewModel.DateEnabled = _transferDialogViewModel.SelectedMail != null;
                treEmails.SelectFirstTvi();
            });
        }

        /// <summary>
        /// Adds more mails to an already open and loaded window. It returns false without change
        /// while the mail tree is disabled or an import is running. It returns true as soon as both
        /// background checks have been started, without waiting for them.
        /// </summary>
        public bool Transfer(List<Email> mails)
        {
            if (mails == null) throw new ArgumentNullException(nameof(mails));
            if (mails.Count == 0) return false;
            if (!IsLoaded) return false; // if window has opened with data and is already loaded

            if (!treEmails.IsEnabled)
            {
                MessageBox.Show("Während eines Updatevorgangs der importierten E-Mails können keine weiteren E-Mails an den WM Smartmail übergeben werden. Bitte warten Sie, bis die Aktualisierung abgeschlossen ist.", "WM Smartmail");
                return false;
            }

            if (_transferDialogViewModel.IsImporting)
            {
                MessageBox.Show("Während eines Importvorgangs können keine E-Mails an den WM Smartmail übergeben werden. Bitte warten Sie, bis der Import abgeschlossen ist.", "WM Smartmail");
                return false;
            }

            try
            {
                if (mails.Count > 0)
                {
                    SaveSelectedMails(mails);
                }

                // The async lambda is taken as a plain Action, so this task finishes at the
                // lambda's first await. Errors are caught inside SetImportHistoryForMails, not
                // here.
                var taskSetImportHistory = new Task(async () => await SetImportHistoryForMails(mails));
                taskSetImportHistory.Start();

                var taskCheckPasswordProtection = new Task(() => CheckMailAttachmentsForPasswordProtection(mails));
                taskCheckPasswordProtection.Start();

                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("Während der Übergabe der E-Mail(s) an WM Smartmail ist ein unbekannter Fehler aufgetreten.", "WM Smartmail");
                DI.Resolve<ILogger>().Error(e, "Error while transferring mails to TransferDialogView.");
                return false;
            }
        }

        /// <summary>
        /// Only queues the UI update and returns an already completed task, so callers can await it
        /// without waiting for the bar to change. A null value shows the text without a progress
        /// value.
        /// </summary>
        public Task UpdateProgressBarMain(string text, double? value = null)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (value is null)
                {
                    progressBarMain.Show(text);
                    return;
                }

                progressBarMain.Show(text, value.Value);
            }));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs only right after a fresh login. When ProcessSentMailsSinceLastLogin reports true,
        /// ViewManager is asked to show the transfer view on the UI thread.
        /// </summary>
        private async Task CheckSentMailsSinceLastLogin(bool isNewLogin)
        {
            if (isNewLogin)
            {
                if (await MailMonitoringService.ProcessSentMailsSinceLastLogin())
                {
                    Dispatcher.Invoke(ViewManager.ShowMailTransferDialogView);
                }
                DI.Resolve<ILogger>().Info("Finished checking sent mails since last login.");
            }
        }

        /// <summary>
        /// Setting ItemsSource to null and back forces the tree to rebuild its items, so changed
        /// checkbox states, icons and colors show up. Dispatcher.Invoke makes this synchronous from
        /// any thread.
        /// </summary>
        private void RefreshEmailTreeView()
        {
            Dispatcher.Invoke(() =>
            {
                treEmails.ItemsSource = null;
                treEmails.ItemsSource = _transferDialogViewModel.TransferredMails;
                treEmails.Refresh();
            });
        }

        /// <summary>
        /// Failures are logged and shown, not rethrown, so Init goes on with the remaining steps.
        /// </summary>
        private async Task InitializeReferenceNumberSeparatorCache()
        {
            try
            {
                await ReferenceNumberSeparatorCache.Init();
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, "Error initializing reference number separator cache.");
                var notification = $"Beim Initialisieren des Registernummer-Trennzeichen Caches ist ein Fehler aufgetreten: {e.Message}";
                Dispatcher.BeginInvoke(new Action(() => notificationArea.ShowNotification(notification, NotificationType.Error)));
            }
        }

        /// <summary>
        /// The progress bar is hidden on both the success and the error path. The tree is refreshed
        /// only on success, to show the loaded history.
        /// </summary>
        private async Task SetImportHistoryForMails(List<Email> mails)
        {
            try
            {
                ProgressBarImportHistory(true);
                await MailImportHistoryService.SetImportHistoryForMails(mails);
                ProgressBarImportHistory(false);
                RefreshEmailTreeView();
                DI.Resolve<ILogger>().Info("Finished fetching import history for mails.");
            }

            catch (Exception e)
            {
                ProgressBarImportHistory(false);
                DI.Resolve<ILogger>().Error(e, "Error fetching import history for mails.");
                var notification = $"Beim Laden der Importhistorie der E-Mails ist ein Fehler aufgetreten: {e.Message}";
                Dispatcher.Invoke(() => { notificationArea.ShowNotification(notification, NotificationType.Error); });
            }
        }

        /// <summary>
        /// Runs synchronously on whichever thread calls it. In Init and Transfer that is a
        /// background thread, so progress and notifications go through the Dispatcher.
        /// </summary>
        private void CheckMailAttachmentsForPasswordProtection(List<Email> mails)
        {
            try
            {
                ProgressBarPasswordProtection(true);
                _attachmentService.CheckForPasswordProtection(mails);
                ProgressBarPasswordProtection(false);
                RefreshEmailTreeView();
                DI.Resolve<ILogger>().Info("Finished checking mail attachments for password protection.");
            }

            catch (Exception e)
            {
                ProgressBarPasswordProtection(false);
                DI.Resolve<ILogger>().Error(e, "Error checking mail attachments for password protection.");
                var notification = $"Beim überprüfen der E-Mail-Anhänge auf Passwortschutz ist ein Fehler aufgetreten: {e.Message}";
                Dispatcher.BeginInvoke(new Action(() => notificationArea.ShowNotification(notification, NotificationType.Error)));
            }
        }

        /// <summary>
        /// Saves all selected mails in the cache and sets their import status according to settings "ImportToScanMacs".
        /// If mail has already been transferred, nothing is changed.
        /// </summary>
        /// <param name="mails">E-Mail-Items to save</param>
        private void SaveSelectedMails(List<Email> mails)
        {
            // TransferDialogCache is rebuilt from the whole incoming list, including mails already
            // shown. The view model list only gets mails whose Id is new.
            if (mails.Count == 0) return;

            // if mails were already transferred once (WM Smartmail already open) clear lists
            TransferDialogCache.Clear();

            var outlookMails = mails.Select(mail => mail.MailItem).ToList();
            TransferDialogCache.Add(outlookMails);

            // The bool flag becomes 0 or 1 through Convert.ToInt32 and is then cast to
            // TransferApp, so this depends on the enum's numeric values.
            var transferApp = Convert.ToInt32(_transferDialogViewModel.TransferToScanMacs);

            // The query is lazy and is checked again for each element while TransferredMails
            // grows. With the same Id twice in one input list, the first copy is added and the
            // second is then found as already transferred.
            var newMails = mails.Where(mail => !MailAlreadyTransferred(mail));
            foreach (var mail in newMails)
            {
                SetTransferAppForMails(new List<Email> {mail}, (TransferApp) transferApp);
                // Mailboxes are only attached when the license flag is set. SetScanMacsMailboxes
                // later assigns the loaded collection to all transferred mails.
                if (_transferDialogViewModel.HasScanMacsLicense)
                {
                    SetMailboxesForMails(new List<Email> {mail}, _transferDialogViewModel.Mailboxes);
                }
                _transferDialogViewModel.TransferredMails.Add(mail);
            }
        }

        /// <summary>
        /// Identity is only the mail Id, not the object reference.
        /// </summary>
        private bool MailAlreadyTransferred(Email mail)
        {
            return _transferDialogViewModel.TransferredMails.Any(transferredMail => transferredMail.Id == mail.Id);
        }

        private void TreeViewMails_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Selection changes are ignored during an import, so the metadata and proposals of the
            // mails being imported stay unchanged.
            if (_transferDialogViewModel.IsImporting)
            {
                return;
            }

            // if treeview item is a mail
            if (treEmails.SelectedItem is Email selectedMail)
            {
                ProcessSelectedMail(selectedMail);
            }

            // if treeview item is an attachment
            else if (treEmails.SelectedItem is EmailAttachment selectedAttachment)
            {
                ProcessSelectedAttachment(selectedAttachment);
            }

            // set dateTimePicker to current value
            _transferDialogViewModel.DateEnabled = _transferDialogViewModel.SelectedMail != null;

            // close popup if open
            KeepRegisterNodeControlOpen(false);
        }

        /// <summary>
        /// Marks the mouse-down as handled so folder nodes in the mail tree cannot be selected.
        /// </summary>
        private void TreeViewMails_Folder_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// async void event-style method. Callers do not wait for the dossier proposals to load.
        /// </summary>
        private async void ProcessSelectedMail(Email selectedMail)
        {
            // if another mail or attachment was selected before, do not update them anymore
            _transferDialogViewModel.SelectedMail = selectedMail;
            _transferDialogViewModel.SelectedItemIsMail = true;

            UpdateMetaInformationSection(selectedMail);
            await GetDossierSuggestions(selectedMail);
        }

        /// <summary>
        /// An attachment shares the metadata and dossier proposals of its parent mail.
        /// SelectedAttachment must be set before the preview step, because IsImageType reads it.
        /// </summary>
        private async void ProcessSelectedAttachment(EmailAttachment selectedAttachment)
        {
            var correspondingMail = MailService.GetCorrespondingMailForAttachment(_transferDialogViewModel.TransferredMails, selectedAttachment);

            _transferDialogViewModel.SelectedMail = correspondingMail;
            _transferDialogViewModel.SelectedAttachment = selectedAttachment;
            _transferDialogViewModel.SelectedItemIsMail = false;

            DownloadAndShowAttachmentPreview(correspondingMail, selectedAttachment);

            UpdateMetaInformationSection(correspondingMail);
            await GetDossierSuggestions(correspondingMail);
        }

        /// <summary>
        /// IsSelected is a nullable bool, so both checked (true) and partly checked (null) mails
        /// count as selected. Mails whose import has finished are always left out.
        /// </summary>
        private List<Email> GetSelectedMails()
        {
            return _transferDialogViewModel.TransferredMails.Where(mail => !mail.IsImportFinished && mail.IsSelected != false).ToList();
        }

        /// <summary>
        /// The mail itself, saved as a file (MailAsFile), counts as one importable item next to its
        /// attachments. Each item must still be unfinished and flagged for import.
        /// </summary>
        private List<EmailAttachment> GetSelectedAttachments()
        {
            var attachments = new List<EmailAttachment>();

            var selectedMails = GetSelectedMails();
            foreach (var mail in selectedMails)
            {
                if (!mail.IsImportFinished && mail.MailAsFile.IsSelectedForImport)
                {
                    attachments.Add(mail.MailAsFile);
                }

                attachments.AddRange(mail.GetAllAttachments(false).Where(x => !x.IsImportFinished && x.IsSelectedForImport));
            }
            return attachments;
        }

        private async Task GetDossierSuggestions(Email selectedMail)
        {
            // ProgressBarDossiers sets IsSearchAllowed to false while a lookup runs, so a new
            // selection during that time does not start a second lookup.
            if (!_transferDialogViewModel.IsSearchAllowed) return;

            ProgressBarDossiers(true);
            await PopulateDossierProposals(selectedMail);
            // After loading, the dossier area is evaluated as if the tree had changed. This
            // updates the metadata section and the mails' dossier lists.
            DossierSelectionUpdated(false, true);
            ProgressBarDossiers(false);
        }

        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Label label = (Label)sender;
            TreeViewItem treeViewItem = label.GetParentItem<TreeViewItem>();

            // if the selected treeviewitem is an attachment -> open it
            if (treeViewItem.DataContext is EmailAttachment)
            {
                // Images are already shown in the preview, so only other types are opened with the
                // path saved when the attachment was selected.
                if (!IsImageType())
                {
                    Process.Start(_transferDialogViewModel.SelectedAttachmentPath);
                }

                // close the treeview attachment item (show preview instead)
                treeViewItem.IsExpanded = false;
            }
        }

        private void EmailChecked(object sender, RoutedEventArgs e)
        {
            SetSelectedForImportPropertyForEmail(sender, true);
        }

        private void EmailUnchecked(object sender, RoutedEventArgs e)
        {
            SetSelectedForImportPropertyForEmail(sender, false);
        }

        /// <summary>
        /// The indeterminate state means a fixed choice. The mail file is deselected, real
        /// attachments are selected, and embedded attachments are deselected. Items whose import
        /// has finished are never touched. Afterwards the mail's state is computed again from these
        /// flags. For example, a mail with no unfinished real attachments ends up as unchecked
        /// (false), not as indeterminate.
        /// </summary>
        private void EmailIndeterminate(object sender, RoutedEventArgs e)
        {
            var checkbox = (CheckBox) sender;
            var treeViewItem = checkbox.GetParentItem<TreeViewItem>();
            var mail = treeViewItem.DataContext as Email;

            if (mail != null)
            {
                if (!mail.MailAsFile.IsImportFinished)
                {
                    mail.MailAsFile.IsSelectedForImport = false;
                }

                foreach (var attachment in mail.RealAttachments.Where(x=>!x.IsImportFinished))
                {
                    attachment.IsSelectedForImport = true;
                }

                foreach (var emailAttachment in mail.EmbeddedAttachments.Where(x=>!x.IsImportFinished))
                {
                    emailAttachment.IsSelectedForImport = false;
                }

                mail.IsSelected = null;
                SetThreeStateCheckboxValueForMail(mail);
                RefreshEmailTreeView();
            }
        }

        private void AttachmentItemChecked(object sender, RoutedEventArgs e)
        {
            SetSelectedForImportPropertyForAttachment(sender, true);
        }

        private void AttachmentItemUnchecked(object sender, RoutedEventArgs e)
        {
            SetSelectedForImportPropertyForAttachment(sender, false);
        }

        /// <summary>
        /// Checking or unchecking a mail applies to every one of its unfinished attachments. The
        /// mail's checkbox is then derived again from them.
        /// </summary>
        private void SetSelectedForImportPropertyForEmail(object sender, bool isSelected)
        {
            var checkbox = (CheckBox)sender;
            var treeViewItem = checkbox.GetParentItem<TreeViewItem>();
            var mail = treeViewItem.DataContext as Email;

            if (mail != null)
            {
                foreach (var attachment in mail.GetAllAttachments(true).Where(x=>!x.IsImportFinished))
                {
                    attachment.IsSelectedForImport = isSelected;
                }

                SetThreeStateCheckboxValueForMail(mail);
            }
        }

        private void SetSelectedForImportPropertyForAttachment(object sender, bool isChecked)
        {
            var checkbox = (CheckBox)sender;
            var treeViewItem = checkbox.GetParentItem<TreeViewItem>();

            var attachment = treeViewItem.DataContext;

            if (attachment is EmailAttachment emailAttachment)
            {
                // The owning mail is found through EmailId. Every attachment of that mail with the
                // same Id gets the new flag.
                var mail = _transferDialogViewModel.TransferredMails.First(n => n.Id == emailAttachment.EmailId);

                foreach (var attachmentChild in mail.GetAllAttachments(true).Where(x => x.Id == emailAttachment.Id))
                {
                    attachmentChild.IsSelectedForImport = isChecked;
                }

                SetThreeStateCheckboxValueForMail(mail);
            }
        }

        /// <summary>
        /// Derives the mail's three-state checkbox from its unfinished attachments. Only true flags
        /// give true, and only false flags give false. A mix gives null as soon as both values have
        /// been seen. For example, flags [true, false, true] stop at the second item with null, and
        /// [true, true] give true. With no unfinished attachments, neither flag is set, so the
        /// result is false.
        /// </summary>
        private void SetThreeStateCheckboxValueForMail(Email mail)
        {
            // A finished mail is always unchecked, whatever its attachments say.
            if (mail.IsImportFinished)
            {
                mail.IsSelected = false;
                RefreshEmailTreeView();
                return;
            }

            var tmpList = new List<bool>();
            foreach (var attachment in mail.GetAllAttachments(true).Where(x=>!x.IsImportFinished))
            {
                tmpList.Add(attachment.IsSelectedForImport);
            }

            var selectedAttachmentsIsTrue = false;
            var selectedAttachmentsIsFalse = false;

            foreach (var value in tmpList)
            {
                if (value)
                {
                    selectedAttachmentsIsTrue = true;
                }
                else
                {
                    selectedAttachmentsIsFalse = true;
                }

                if (selectedAttachmentsIsTrue && selectedAttachmentsIsFalse)
                {
                    mail.IsSelected = null;
                    RefreshEmailTreeView();
                    return;
                }
            }

            mail.IsSelected = selectedAttachmentsIsTrue;
            RefreshEmailTreeView();
        }

        private void AttachmentIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the attachment only on a double click or more, using the path saved by
            // DownloadAndShowAttachmentPreview.
            if (e.ClickCount >= 2)
            {
                Process.Start(_transferDialogViewModel.SelectedAttachmentPath);
            }
        }

        /// <summary>
        /// Saves the item to a file so it can be previewed or opened, and sets exactly one of image
        /// or icon in the view model. For a mail file, the whole mail is saved in MSG format.
        /// Images are read fully into memory for display.
        /// </summary>
        private void DownloadAndShowAttachmentPreview(Email email, EmailAttachment emailAttachment)
        {
            if (emailAttachment.IsEmailFile)
            {
                _transferDialogViewModel.SelectedAttachmentPath = email.Save(OlSaveAsType.olMSG, true);
                _transferDialogViewModel.SelectedAttachmentIcon = MailService.GetAttachmentFileIcon(_transferDialogViewModel.SelectedAttachmentPath);

                _transferDialogViewModel.SelectedAttachmentIsImage = false;
                _transferDialogViewModel.SelectedAttachmentImage = null;
            }
            else
            {
                _transferDialogViewModel.SelectedAttachmentPath = emailAttachment.Save(true);

                if (IsImageType())
                {
                    _transferDialogViewModel.SelectedAttachmentImage = File.ReadAllBytes(_transferDialogViewModel.SelectedAttachmentPath);
                    _transferDialogViewModel.SelectedAttachmentIsImage = true;
                    _transferDialogViewModel.SelectedAttachmentIcon = null;
                }
                else
                {
                    _transferDialogViewModel.SelectedAttachmentIcon = MailService.GetAttachmentFileIcon(_transferDialogViewModel.SelectedAttachmentPath);
                    _transferDialogViewModel.SelectedAttachmentIsImage = false;
                    _transferDialogViewModel.SelectedAttachmentImage = null;
                }
            }
        }

        private void DossierSelection_OnSelectedItemChanged(object sender, SelectionChangedEventArgs e)
        {
            DossierSelectionUpdated(true, false);
        }

        private void DossierSelection_MouseUp(object sender, MouseButtonEventArgs e)
        {
            DossierSelectionUpdated(true, false);
        }

        /// <summary>
        /// Keeps the two dossier views exclusive. A choice in the selection list clears the tree
        /// selection, and a choice in the tree unselects the list. The shown dossier then drives
        /// the metadata section. Both flags false means neither source applies, so the dossier
        /// information is reset. In every case, the current selection is then copied to the
        /// selected mails and the import flags are derived from it.
        /// </summary>
        private void DossierSelectionUpdated(bool fromDossierSelectionSection, bool fromDossierTreeView)
        {
            // ---------- Metainformationsbereich ----------
            // MouseUp on Auswahlbereich
            if (fromDossierSelectionSection && boxDossierSelection.SelectedIndex >= 0)
            {
                if (boxDossierSelection.SelectedItem is Dossier dossierFromSelection)
                {
                    treDossiers.ClearSelection();

                    UpdateMetaInformationSection(dossierFromSelection);
                }
                else
                {
                    ResetDossierInformation();
                }
            }

            // MouseUp on tree
            else if (fromDossierTreeView)
            {
                // if mouse down was in treeview
                if (treDossiers.SelectedItem is Dossier dossierFromTree)
                {
                    boxDossierSelection.UnselectAll();
                    UpdateMetaInformationSection(dossierFromTree);
                }
                // if mouse down was on checkbox
                else
                {
                    // Clicking a checkbox does not select the tree item, so the first entry of
                    // SelectedDossiers is used instead. It is shown only if it is still checked.
                    var dossierFromTreeNullable = _transferDialogViewModel.SelectedDossiers.FirstOrDefault();

                    // if dossier is selected -> update metadata section
                    // if dossier is unselected -> metadata section must not be shown
                    // -> reset dossier from selection (for metadata section)
                    if (dossierFromTreeNullable is {IsSelected: true})
                    {
                        boxDossierSelection.UnselectAll();
                        UpdateMetaInformationSection(dossierFromTreeNullable);
                    }
                    else
                    {
                        ResetDossierInformation();
                    }
                }
            }

            else
            {
                ResetDossierInformation();
            }

            // ----- UPDATE DOSSIER SELECTION FOR MAILS -----
            UpdateDossierSelectionForSelectedMails();

            // close popup if open
            KeepRegisterNodeControlOpen(false);

            // Both flags are recomputed from the same selection, so they are always opposite after
            // this method.
            _transferDialogViewModel.ImportWithoutDossier = !_transferDialogViewModel.SelectedDossiers.Any();
            _transferDialogViewModel.IsDossierSelectedForImport = _transferDialogViewModel.SelectedDossiers.Any();
        }

        /// <summary>
        /// Unchecking a dossier in the selection list removes it from the shared selection and
        /// updates the mails right away.
        /// </summary>
        private void DossierSelection_Dossier_Unchecked(object sender, RoutedEventArgs e)
        {
            var checkbox = (CheckBox)sender;
            var listBoxItem = checkbox.GetParentItem<ListBoxItem>();

            var dossier = listBoxItem.DataContext as Dossier;

            if (dossier != null)
            {
                _transferDialogViewModel.RemoveDossierFromSelection(dossier);

                UpdateDossierSelectionForSelectedMails();
            }
        }

        /// <summary>
        /// Every selected, unfinished mail receives its own copy of the current dossier selection,
        /// not only the mail being shown.
        /// </summary>
        private void UpdateDossierSelectionForSelectedMails()
        {
            var mails = GetSelectedMails();

            foreach (var mail in mails)
            {
                mail.ImportInformation.Dossiers = _transferDialogViewModel.SelectedDossiers.ToList();
            }
        }

        /// <summary>
        /// Builds the proposal request from the mail. Reference numbers are extracted only when
        /// there is text to analyze. External reference numbers are added only when the setting is
        /// on. On HTTP 401 the login is retried once, and isRetry stops further recursion. The
        /// result is null when the retry fails or a second 401 comes back, and callers treat null
        /// as failure without a message.
        /// </summary>
        private async Task<DossierResponse> GetDossiersForMail(Email mail, bool isRetry = false)
        {
            if (mail == null) throw new ArgumentNullException(nameof(mail));

            // Create DTO
            var dto = mail.ToDto();

            // Extract reference numbers from mail
            var toSearch = MailService.GetMailContentToAnalyze(mail);
            if (!string.IsNullOrWhiteSpace(toSearch))
            {
                var separators = await ReferenceNumberSeparatorCache.GetSeparators();

                try
                {
                    dto.ReferenceNumbers = _referenceNumberDetector.GetReferenceNumbers(toSearch, _transferDialogViewModel.NotaryPrefixes, separators);

                    if (Properties.Settings.Default.SearchExternalRefNrs)
                    {
                        dto.ExternalReferenceNumbers = _referenceNumberDetector.GetExternalReferenceNumbers(toSearch);
                    }
                }
                catch (Exception e)
                {
                    // An extraction error does not stop the request. It continues with empty
                    // reference-number lists and shows a notification on the UI thread.
                    DI.Resolve<ILogger>().Error($"Error extracting reference numbers from mail: {e.GetType()}: {e.Message}");
                    dto.ReferenceNumbers = new List<string>();
                    dto.ExternalReferenceNumbers = new List<string>();
                    Dispatcher.Invoke(() =>
                    {
                        notificationArea.ShowNotification("Bei der Extraktion von Aktenzeichen aus der Mail ist ein unerwarteter Fehler aufgetreten.", NotificationType.Error);
                    });
                }

            }

            var api = new ApiCall(new HttpClient());
            var jwt = TokenCache.GetJwt();

            DossierResponse response;
            // The setting chooses between proposing from active dossiers only and from all
            // dossiers.
            if (Properties.Settings.Default.SearchActiveDossiersOnly)
            {
                response = await api.Propose(jwt, dto);
            }
            else
            {
                response = await api.ProposeAll(jwt, dto);
            }

            if (response.Status != HttpStatusCode.Unauthorized) return response;
            if (!isRetry)
            {
                if (await RetryLogin())
                {
                    return await GetDossiersForMail(mail, true);
                }
            }
            return null;
        }

        /// <summary>
        /// Free-text search with the same active-only setting and the same single login retry on
        /// 401 as GetDossiersForMail. Empty or whitespace queries throw.
        /// </summary>
        private async Task<DossierResponse> GetDossiersForQuery(string searchQuery, bool isRetry = false)
        {
            if (string.IsNullOrWhiteSpace(searchQuery)) throw new ArgumentException("searchQuery must not be empty.");

            var api = new ApiCall(new HttpClient());
            var jwt = TokenCache.GetJwt();

            DossierResponse response;
            if (Properties.Settings.Default.SearchActiveDossiersOnly)
            {
                response = await api.Search(jwt, searchQuery);
            }
            else
            {
                response = await api.SearchAll(jwt, searchQuery);
            }

            if (response.Status != HttpStatusCode.Unauthorized) return response;
            if (!isRetry)
            {
                if (await RetryLogin())
                {
                    return await GetDossiersForQuery(searchQuery, true);
                }
            }
            return null;
        }

        /// <summary>
        /// Handled on the window, so F1 and Ctrl+F work from any focused control.
        /// </summary>
        private void AdonisWindow_KeyUp(object sender, KeyEventArgs e)
        {
            // 'F1' on window (not only search field)
            if (e.Key == Key.F1)
            {
                System.Windows.Forms.Help.ShowHelp(null, "Help/WM Smartmail.chm");
            }

            // 'STRG + F' - search (from anywhere in window)
            if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && e.Key == Key.F)
            {
                SearchBoxSetFocusAndSelectAll();
            }
        }

        /// <summary>
        /// Runs when the proposal tree's binding target updates. Automatic selection is skipped for
        /// search results, which is detected only by the exact header text that GetDossiersHeader
        /// and the text search set.
        /// </summary>
        private void TreDossiers_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            if (_transferDialogViewModel.DossiersHeader == "Suchergebnisse:") return;

            if (_transferDialogViewModel.SelectedMail != null)
            {
                SelectFirstDossierOrSavedSelection(_transferDialogViewModel.SelectedMail);
            }
            else if (_transferDialogViewModel.SelectedAttachment != null)
            {
                // With only an attachment selected, the parent mail's saved dossier selection is
                // used.
                var correspondingMail = MailService.GetCorrespondingMailForAttachment(_transferDialogViewModel.TransferredMails, _transferDialogViewModel.SelectedAttachment);
                SelectFirstDossierOrSavedSelection(correspondingMail);
            }

            DossierSelectionUpdated(false, true);
        }

        private void DossierTreeView_MouseUp(object sender, MouseButtonEventArgs e)
        {
            DossierSelectionUpdated(false, true);
        }

        /// <summary>
        /// Keeps an existing dossier choice on the mail. Otherwise it selects the first dossier of
        /// the first DossierProposal in the tree and stops there.
        /// </summary>
        private void SelectFirstDossierOrSavedSelection(Email mail)
        {
            if (mail.ImportInformation.Dossiers.Any()) return;

            foreach (var item in treDossiers.Items)
            {
                if (item is not DossierProposal proposal) continue;

                var dossier = proposal.Dossiers.First();
                _transferDialogViewModel.AddDossierToSelection(dossier);
                
                DossierSelectionUpdated(false, true);
                break;
            }
        }

        private async void BoxSearch_KeyUp(object sender, KeyEventArgs e)
        {
            // 'Enter' in search field
            if(e.Key == Key.Return)
            {
                // The three-character minimum is checked on the raw text before trimming.
                if (boxSearch.Text.Length < 3)
                {
                    notificationArea.ShowNotification("Eine Suchanfrage muss mindestens drei Zeichen lang sein.", NotificationType.Notice);
                    SearchBoxSetFocusAndSelectAll();
                    return;
                }

                ResetDossierInformation();

                ProgressBarDossiers(true);
                notificationArea.HideNotification();
                await PopulateDossierProposals(boxSearch.Text.Trim());
                ProgressBarDossiers(false);

                SearchBoxSetFocusAndSelectAll();
            }
        }

        /// <summary>
        /// Clears only the dossier shown in the metadata section. SelectedDossiers stays, and the
        /// import flags are derived from it.
        /// </summary>
        private void ResetDossierInformation()
        {
            _transferDialogViewModel.SelectedDossier = null;
            _transferDialogViewModel.IsDossierSelectedForImport = _transferDialogViewModel.SelectedDossiers.Any();
            _transferDialogViewModel.IsDossierSelectedInDossierSelectionSectionOrTreeView = false;
            _transferDialogViewModel.RegisterNodes = null;
            _transferDialogViewModel.ImportWithoutDossier = !_transferDialogViewModel.SelectedDossiers.Any();
        }

        /// <summary>
        /// Clears the shared selection and also unchecks every proposed dossier, so the tree no
        /// longer shows old checks.
        /// </summary>
        private void ResetDossierSelection()
        {
            _transferDialogViewModel.SelectedDossiers.Clear();
            if (_transferDialogViewModel.DossierProposals != null)
            {
                foreach (var dossier in _transferDialogViewModel.DossierProposals.SelectMany(dossierProposal => dossierProposal.Dossiers))
                {
                    dossier.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Besides clearing the list, the header goes back to the proposal text, so
        /// TreDossiers_TargetUpdated selects automatically again afterwards.
        /// </summary>
        private void ResetDossierProposals()
        {
            _transferDialogViewModel.DossierProposals = null;
            treDossiers.ItemsSource = _transferDialogViewModel.DossierProposals;
            gridDossiers.Visibility = Visibility.Collapsed;
            _transferDialogViewModel.DossiersHeader = "Vorschläge:";
        }

        private void SearchBoxSetFocusAndSelectAll()
        {
            boxSearch.SelectAll();
            boxSearch.Focus();
        }

        /// <summary>
        /// Also closes the register-node popup and enables the date picker again when a mail is
        /// selected.
        /// </summary>
        private void TreeViewDossiers_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if(treDossiers.SelectedItem is Dossier dossier)
            {
                UpdateMetaInformationSection(dossier);
            }

            KeepRegisterNodeControlOpen(false);

            // set dateTimePicker to current value
            _transferDialogViewModel.DateEnabled = _transferDialogViewModel.SelectedMail != null;
        }

        private void UpdateMetaInformationSection(Email mail)
        {
            SetDateMetaInformationForMail(mail);
            SetTransferAppMetaInformationForMail(mail);
        }

        /// <summary>
        /// A dossier shown in the metadata section drives the category list, the register nodes and
        /// the mailbox autoselection.
        /// </summary>
        private void UpdateMetaInformationSection(Dossier dossier)
        {
            _transferDialogViewModel.SelectedDossier = dossier;
            _transferDialogViewModel.IsDossierSelectedInDossierSelectionSectionOrTreeView = true;
            _transferDialogViewModel.ImportWithoutDossier = !_transferDialogViewModel.SelectedDossiers.Any();

            SetDocumentCategories(dossier);
            SetRegisterNodes(dossier);
            ApplyAutoselectionToMailboxes(dossier);
        }

        private void TreeViewDossier_Folder_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Labels whose text is a dossier type name act as group headers. Their mouse-down is
            // swallowed so they cannot be selected.
            if (Constants.DossierTypesList.Contains(((Label)sender).Content.ToString()))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Checking a dossier in the tree adds it to the shared selection and passes it on to all
        /// selected mails.
        /// </summary>
        private void Dossier_Checked(object sender, RoutedEventArgs e)
        {
            var checkbox = (CheckBox)sender;
            var treeViewItem = checkbox.GetParentItem<TreeViewItem>();
            var dossier = treeViewItem.DataContext as Dossier;

            if (dossier != null)
            {
                _transferDialogViewModel.AddDossierToSelection(dossier);
            }

            UpdateDossierSelectionForSelectedMails();
            DossierSelectionUpdated(false, true);
        }

        private void Dossier_Unchecked(object sender, RoutedEventArgs e)
        {
            var checkbox = (CheckBox)sender;
            var treeViewItem = checkbox.GetParentItem<TreeViewItem>();
            var dossier = treeViewItem.DataContext as Dossier;

            if (dossier != null)
            {
                _transferDialogViewModel.RemoveDossierFromSelection(dossier);
            }

            UpdateDossierSelectionForSelectedMails();
            DossierSelectionUpdated(false, true);
        }

        /// <summary>
        /// The category list is filled from the dossier only while it is null or holds just the
        /// placeholder entry. Once filled, later dossiers do not replace it. Only active categories
        /// are listed, behind the placeholder at index 0.
        /// </summary>
        private void SetDocumentCategories(Dossier selectedDossier)
        {
            if (_transferDialogViewModel.DocumentCategories == null || _transferDialogViewModel.DocumentCategories.Count == 1)
            {
                var documentCategories = new ObservableCollection<DocumentCategory>();
                var noCategory = new DocumentCategory { Description = "--- ohne Zuordnung ---" };
                documentCategories.Add(noCategory);

                foreach (var category in selectedDossier.DocumentCategories)
                {
                    if (category.IsActive)
                    {
                        documentCategories.Add(category);
                    }
                }

                _transferDialogViewModel.DocumentCategories = documentCategories;
            }

            // ohne zuordnung
            if (_transferDialogViewModel.SelectedDocumentCategory == null)
            {
                // Without a remembered category, the placeholder at index 0 is selected.
                Dispatcher.Invoke(() => { boxCategory.SelectedIndex = 0; });
            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    // FindIndex returns -1 when the remembered category is missing from the list,
                    // and index -1 clears the combo box selection.
                    boxCategory.SelectedIndex = _transferDialogViewModel.DocumentCategories.ToList()
                        .FindIndex(x => x.Id == _transferDialogViewModel.SelectedDocumentCategory.Id);
                });
            }
        }

        /// <summary>
        /// Startup version. It makes sure the placeholder entry exists, marks the import as without
        /// dossier and selects the placeholder.
        /// </summary>
        private void SetDocumentCategories()
        {
            if (_transferDialogViewModel.DocumentCategories == null)
            {
                var documentCategories = new ObservableCollection<DocumentCategory>();
                var noCategory = new DocumentCategory { Description = "--- ohne Zuordnung ---" };
                documentCategories.Add(noCategory);

                _transferDialogViewModel.DocumentCategories = documentCategories;
            }

            _transferDialogViewModel.ImportWithoutDossier = true;
            Dispatcher.Invoke(() => { boxCategory.SelectedIndex = 0; });
        }

        /// <summary>
        /// Lookup order: search results cached for this mail, then cached proposals, then the
        /// backend. Only a hit in the search cache makes the header say search results. Empty
        /// proposal lists are never cached, so a mail without proposals asks the backend again on
        /// each selection.
        /// </summary>
        private async Task PopulateDossierProposals(Email email)
        {
            if (email == null) throw new ArgumentNullException(nameof(email));

            var proposals = GetCachedSearchResults(email.Id);
            var isSearchResult = proposals.Count > 0;

            if (proposals.Count == 0)
            {
                proposals = GetCachedDossierProposals(email.Id);
            }

            if (proposals.Count == 0)
            {
                var response = await GetDossiersForMail(email);
                // A failed or null response leaves the tree as ProgressBarDossiers cleared it.
                // Only the header is set, and any error notice has already been shown by
                // EvaluateDossierResponse.
                if (!EvaluateDossierResponse(response))
                {
                    _transferDialogViewModel.DossiersHeader = GetDossiersHeader(isSearchResult);
                    return;
                }

                CheckAlreadySelectedDossiers(response.Result);
                proposals = DossierProposalHelper.GetDossierProposalsForDossiers(response.Result);
                SaveProposalsToCache(email.Id, proposals);
            }

            if (!proposals.Any())
            {
                notificationArea.HideNotification();
                notificationArea.ShowNotification("Es wurden keine Aktenvorschläge für die ausgewählte E-Mail gefunden.", NotificationType.Notice);
                _transferDialogViewModel.DossierProposals = null;
                treDossiers.ItemsSource = _transferDialogViewModel.DossierProposals;
                gridDossiers.Visibility = Visibility.Collapsed;
                _transferDialogViewModel.DossiersHeader = GetDossiersHeader(isSearchResult);
                return;
            }

            _transferDialogViewModel.DossiersHeader = GetDossiersHeader(isSearchResult);
            _transferDialogViewModel.DossierProposals = proposals;
            treDossiers.ItemsSource = _transferDialogViewModel.DossierProposals;
        }

        /// <summary>
        /// Dossiers from the backend are new objects. They are matched to the current selection
        /// through GetUniqueId so their checkboxes show as checked.
        /// </summary>
        private void CheckAlreadySelectedDossiers(List<Dossier> dossiers)
        {
            foreach (var dossier in dossiers)
            {
                if (_transferDialogViewModel.SelectedDossiers.Select(x => x.GetUniqueId()).Contains(dossier.GetUniqueId()))
                {
                    dossier.IsSelected = true;
                }
            }
        }

        private static string GetDossiersHeader(bool isSearchResult)
        {
            return isSearchResult ? "Suchergebnisse:" : "Vorschläge:";
        }

        /// <summary>
        /// A new search always drops this mail's earlier search results first. For a selected mail
        /// the cache lookup is then empty and the backend is queried. The results are cached under
        /// the selected mail's Id, so they come back when the mail is selected again.
        /// </summary>
        private async Task PopulateDossierProposals(string toSearch)
        {
            if (string.IsNullOrWhiteSpace(toSearch))
            {
                return;
            }

            DeleteCachedSearchResultsForSelectedMail();

            _transferDialogViewModel.DossiersHeader = "Suchergebnisse:";
            var proposals = GetCachedSearchResults(_transferDialogViewModel.SelectedMail?.Id);

            if (proposals.Count == 0)
            {
                // The query sent is the box text as it is now, not the trimmed argument.
                var response = await GetDossiersForQuery(boxSearch.Text);
                if (!EvaluateDossierResponse(response))
                {
                    return;
                }

                CheckAlreadySelectedDossiers(response.Result);
                proposals = DossierProposalHelper.GetDossierProposalsForDossiers(response.Result);
                SaveSearchResultsToCache(_transferDialogViewModel.SelectedMail?.Id, proposals);
            }

            if (!proposals.Any())
            {
                notificationArea.ShowNotification("Es wurden keine Aktenvorschläge für die gesuchten Parameter gefunden.", NotificationType.Notice);
                _transferDialogViewModel.DossierProposals = null;
                treDossiers.ItemsSource = _transferDialogViewModel.DossierProposals;
                gridDossiers.Visibility = Visibility.Collapsed;
                return;
            }

            _transferDialogViewModel.DossierProposals = proposals;
            treDossiers.ItemsSource = _transferDialogViewModel.DossierProposals;
            gridDossiers.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Removes only the first cache entry for the selected mail. Nothing happens when no mail
        /// is selected.
        /// </summary>
        private void DeleteCachedSearchResultsForSelectedMail()
        {
            if (_transferDialogViewModel.SelectedMail != null)
            {
                var cacheForMail = _transferDialogViewModel.SearchResultCache.FirstOrDefault(x => x.EmailId == _transferDialogViewModel.SelectedMail.Id);
                if (cacheForMail != null)
                {
                    _transferDialogViewModel.SearchResultCache.Remove(cacheForMail);
                }
            }
        }

        /// <summary>
        /// OK is the only success. Null returns false silently, because the login-retry path has
        /// already shown its own message. Every other status shows a notification, with a specific
        /// text for 503 and the server's message for 400 and 500.
        /// </summary>
        private bool EvaluateDossierResponse(DossierResponse response)
        {
            if (response == null) return false;

            switch (response.Status)
            {
                case HttpStatusCode.OK:
                    return true;
                case HttpStatusCode.ServiceUnavailable:
                    notificationArea.ShowNotification("Es konnte keine Verbindung zum Remoteserver hergestellt werden. Stellen Sie sicher, dass Valrarix Application Server am Laufen ist.", NotificationType.Error);
                    return false;
                case HttpStatusCode.BadRequest:
                case HttpStatusCode.InternalServerError:
                    notificationArea.ShowNotification(response.GetErrorMessage(), NotificationType.Error);
                    return false;
                default:
                    notificationArea.ShowNotification($"Beim Zugriff auf Valrarix Application Server ist ein Fehler aufgetreten: {response.GetErrorMessage()}", NotificationType.Error);
                    return false;
            }
        }

        /// <summary>
        /// Returns the cached list object of the first matching entry. Otherwise it returns a new
        /// empty list, so callers can always test Count.
        /// </summary>
        private List<DossierProposal> GetCachedDossierProposals(string emailId)
        {
            var proposals = new List<DossierProposal>();

            foreach (var cachedEntry in _transferDialogViewModel.DossierProposalsCache)
            {
                if (cachedEntry.EmailId == emailId)
                {
                    return cachedEntry.Proposals;
                }
            }

            return proposals;
        }

        /// <summary>
        /// Same lookup as GetCachedDossierProposals, against the search result cache.
        /// </summary>
        private List<DossierProposal> GetCachedSearchResults(string emailId)
        {
            var proposals = new List<DossierProposal>();

            foreach (var cachedEntry in _transferDialogViewModel.SearchResultCache)
            {
                if (cachedEntry.EmailId == emailId)
                {
                    return cachedEntry.Proposals;
                }
            }

            return proposals;
        }

        /// <summary>
        /// Empty lists are not stored, and an empty or null Id throws. Entries are appended without
        /// checking for an existing one.
        /// </summary>
        private void SaveProposalsToCache(string emailId, List<DossierProposal> proposals)
        {
            if (string.IsNullOrEmpty(emailId)) throw new ArgumentException("emailId must not be empty.");
            if (proposals.Count == 0) return;

            var cache = new DossierProposalCache { EmailId = emailId, Proposals = proposals };
            _transferDialogViewModel.DossierProposalsCache.Add(cache);
        }

        /// <summary>
        /// Same rules as SaveProposalsToCache, for the search result cache.
        /// </summary>
        private void SaveSearchResultsToCache(string emailId, List<DossierProposal> proposals)
        {
            if (string.IsNullOrEmpty(emailId)) throw new ArgumentException("emailId must not be empty.");
            if (proposals.Count == 0) return;

            var cache = new MailSearchResultCache {EmailId = emailId, Proposals = proposals};
            _transferDialogViewModel.SearchResultCache.Add(cache);
        }

        /// <summary>
        /// Shows the date kept in the given mail's import information.
        /// </summary>
        private void SetDateMetaInformationForMail(Email mail)
        {
            dateTimePicker.SelectedDate = mail.ImportInformation.Date;
        }

        /// <summary>
        /// Shows the mail's own target app in the two checkboxes.
        /// </summary>
        private void SetTransferAppMetaInformationForMail(Email mail)
        {
            chkFachanwendung.IsChecked = mail.ImportInformation.TransferApp is TransferApp.Fachanwendung;
            chkWmDoku.IsChecked = mail.ImportInformation.TransferApp is TransferApp.ScanMacs;
        }

        /// <summary>
        /// The chosen category is written to every transferred mail, not only the selected ones,
        /// and is remembered for the next dossier.
        /// </summary>
        private void DocumentCategoryChanged(object sender, SelectionChangedEventArgs e)
        {
            var documentCategory = boxCategory.SelectedItem as DocumentCategory;

            if (documentCategory != null)
            {
                foreach (var mail in _transferDialogViewModel.TransferredMails)
                {
                    mail.ImportInformation.DocumentCategory = documentCategory;
                }

                _transferDialogViewModel.SelectedDocumentCategory = documentCategory;
            }
        }

        /// <summary>
        /// The two checkboxes act as a pair, so checking one target app and unchecking the other
        /// lead to the same value. Each change applies to all transferred mails.
        /// </summary>
        private void ImportToScanMacs_Checked(object sender, RoutedEventArgs e)
        {
            SetTransferAppForMails(_transferDialogViewModel.TransferredMails, TransferApp.ScanMacs);
        }

        private void ImportToScanMacs_Unchecked(object sender, RoutedEventArgs e)
        {
            SetTransferAppForMails(_transferDialogViewModel.TransferredMails, TransferApp.Fachanwendung);
        }

        private void ImportToFachanwendung_Checked(object sender, RoutedEventArgs e)
        {
            SetTransferAppForMails(_transferDialogViewModel.TransferredMails, TransferApp.Fachanwendung);
        }

        private void ImportToFachanwendung_Unchecked(object sender, RoutedEventArgs e)
        {
            SetTransferAppForMails(_transferDialogViewModel.TransferredMails, TransferApp.ScanMacs);
        }

        private void SetTransferAppForMails(IEnumerable<Email> mails, TransferApp transferApp)
        {
            foreach (var mail in mails)
            {
                mail.ImportInformation.TransferApp = transferApp;
            }
        }

        /// <summary>
        /// Keeps the register-node popup open while a checkbox inside it has focus.
        /// </summary>
        private void Popup_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is CheckBox && Popup.IsFocused)
            {
                KeepRegisterNodeControlOpen(true);
            }
        }

        /// <summary>
        /// Toggles the popup. KeepRegisterNodeControlOpen also sets StaysOpen to the same value.
        /// </summary>
        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            KeepRegisterNodeControlOpen(!Popup.IsOpen);
        }

        /// <summary>
        /// A click anywhere else in the window closes the register-node popup.
        /// </summary>
        private void TransferDialogView_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            KeepRegisterNodeControlOpen(false);
        }

        private void RegisterNode_Checked(object sender, RoutedEventArgs e)
        {
            SetRegisterNodesHeader();
        }

        private void RegisterNode_Unchecked(object sender, RoutedEventArgs e)
        {
            SetRegisterNodesHeader();
        }

        /// <summary>
        /// Builds the popup header from the shown dossier's selected register nodes, for example
        /// two selected nodes give "first, second". The placeholder text is used when there is no
        /// dossier or no selection.
        /// </summary>
        private void SetRegisterNodesHeader()
        {
            string registerNodes = null;
            if (_transferDialogViewModel.SelectedDossier != null)
            {
                var selectedRegisterNodes = _transferDialogViewModel.SelectedDossier.GetSelectedRegisterNodes();
                if (selectedRegisterNodes.Any())
                {
                    registerNodes = string.Join(", ", selectedRegisterNodes.Select(x => x.Description));
                }

            }

            if (string.IsNullOrWhiteSpace(registerNodes))
            {
                registerNodes = "--- ohne Zuordnung ---";
            }

            _transferDialogViewModel.RegisterNodesHeader = registerNodes;
        }

        /// <summary>
        /// The view model gets the dossier's own RegisterNodes list. The placeholder node added to
        /// an empty list therefore also appears in the popup.
        /// </summary>
        private void SetRegisterNodes(Dossier selectedDossier)
        {
            _transferDialogViewModel.SelectedDossier = selectedDossier;
            _transferDialogViewModel.RegisterNodes = selectedDossier.RegisterNodes;

            // if saved dossier has no register nodes
            if (!selectedDossier.RegisterNodes.Any())
            {
                selectedDossier.RegisterNodes.Add(MetaInformationHelper.GetNoRegisterNodesControl());
            }

            SetRegisterNodesHeader();
            KeepRegisterNodeControlOpen(false);
        }

        /// <summary>
        /// IsOpen and StaysOpen are always set together, so an open popup does not close when it
        /// loses focus.
        /// </summary>
        private void KeepRegisterNodeControlOpen(bool keepOpen)
        {
            Popup.IsOpen = keepOpen;
            Popup.StaysOpen = keepOpen;
        }

        /// <summary>
        /// Collapsing a node inside the popup would otherwise let it close, so it is kept open.
        /// </summary>
        private void TreeViewItem_Collapsed(object sender, RoutedEventArgs e)
        {
            KeepRegisterNodeControlOpen(true);
        }

        /// <summary>
        /// Retries the login once on 401 and asks for the mailboxes again after success. Every
        /// other status is returned to the caller unchanged.
        /// </summary>
        private async Task<MailboxesResponse> GetAllMailboxes(bool isRetry = false)
        {
            var api = new ApiCall(new HttpClient());
            var jwt = TokenCache.GetJwt();
            var response = await api.Mailboxes(jwt);

            switch (response.Status)
            {
                case HttpStatusCode.OK or HttpStatusCode.BadRequest or HttpStatusCode.ServiceUnavailable:
                    return response;
                case HttpStatusCode.Unauthorized:
                    if (!isRetry)
                    {
                        if (await RetryLogin())
                        {
                            return await GetAllMailboxes(true);
                        }
                    }
                    return response;
                default:
                    return response;
            }
        }

        private void MailboxChecked(object sender, RoutedEventArgs e)
        {
            SetImportToScanMacsProperty(sender, true);
        }

        private void MailboxUnchecked(object sender, RoutedEventArgs e)
        {
            SetImportToScanMacsProperty(sender, false);
        }

        /// <summary>
        /// Each selected mail gets the same shared Mailboxes collection. Checking a mailbox later
        /// therefore changes the choice for all of these mails at once.
        /// </summary>
        private void BoxMailboxes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetMailboxesForMails(GetSelectedMails(), _transferDialogViewModel.Mailboxes);
            RefreshMailboxes();
        }

        private void BoxMailboxes_KeyUp(object sender, KeyEventArgs e)
        {
            // Keys that do not map to a character are ignored.
            var pressedLetter = e.Key.GetChar();

            if (pressedLetter != null)
            {
                SelectMailboxForPressedKey(pressedLetter);
            }
        }

        private void SelectMailboxForPressedKey(char? pressedLetter)
        {
            // Jumps to the first mailbox whose name starts with exactly the pressed character. The
            // match is case-sensitive.
            var mailbox = _transferDialogViewModel.Mailboxes.FirstOrDefault(x => x.Name[0] == pressedLetter);

            if (mailbox != null)
            {
                boxMailboxes.SelectedIndex = _transferDialogViewModel.Mailboxes.IndexOf(mailbox);
            }
        }

        private static void SetMailboxesForMails(IEnumerable<Email> mails, ObservableCollection<Mailbox> mailboxes)
        {
            foreach (var mail in mails)
            {
                mail.ImportInformation.Mailboxes = mailboxes;
            }
        }

        /// <summary>
        /// Starts from the "no mailbox" state. Then, depending on the settings, it checks the
        /// current user's mailbox and the dossier's clerk mailboxes, both matched by exact name.
        /// Without a dossier only the own mailbox can be chosen. Errors are only logged.
        /// </summary>
        private void ApplyAutoselectionToMailboxes(Dossier dossier = null)
        {
            try
            {
                ResetMailboxes();

                if (Properties.Settings.Default.AutoselectOwnMailbox)
                {
                    var ownMailbox = _transferDialogViewModel.Mailboxes.FirstOrDefault(x => x.Name == Properties.Settings.Default.CurrentUser);
                    if (ownMailbox != null)
                    {
                        ownMailbox.ImportToScanMacs = true;
                    }
                }

                if (Properties.Settings.Default.AutoselectDossierClerkMailbox && dossier != null)
                {
                    var clerkMailboxNames = dossier.GetClerkMailboxNames();
                    foreach (var clerkMailboxName in clerkMailboxNames)
                    {
                        var clerkMailbox = _transferDialogViewModel.Mailboxes.FirstOrDefault(x => x.Name == clerkMailboxName);
                        if (clerkMailbox != null)
                        {
                            clerkMailbox.ImportToScanMacs = true;
                        }
                    }
                }

                RefreshMailboxes();
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error($"Error applying autoselection to mailboxes: {e}");
            }
        }

        /// <summary>
        /// SetNoMailboxValue runs before the header is built, so the header already shows the
        /// corrected placeholder entry.
        /// </summary>
        private void RefreshMailboxes()
        {
            Dispatcher.Invoke(() =>
            {
                SetNoMailboxValue();
                SetMailboxesToggleButtonValue();
                boxMailboxes.Items.Refresh();
                boxMailboxes.Refresh();
            });
        }

        private void SetMailboxesToggleButtonValue()
        {
            SetMailboxesHeaderValue();

            // The header text is pushed into the combo box's toggle buttons as well as into the
            // view model.
            var childs = boxMailboxes.FindVisualChild<ToggleButton>();
            if (childs != null)
            {
                foreach (var child in childs)
                {
                    child.Content = _transferDialogViewModel.MailboxesHeader;
                }
            }
        }

        /// <summary>
        /// Joins the names of all checked mailboxes, including the placeholder entry when it is
        /// checked. The fixed text is used only when nothing at all is checked.
        /// </summary>
        private void SetMailboxesHeaderValue()
        {
            var mailboxNames = _transferDialogViewModel.Mailboxes
                .Where(mailbox => mailbox.ImportToScanMacs).Select(mailbox => mailbox.Name).ToList();

            if (!mailboxNames.Any())
            {
                mailboxNames.Add("kein Posteingang");
            }

            _transferDialogViewModel.MailboxesHeader = string.Join(", ", mailboxNames);
        }

        private void SetImportToScanMacsProperty(object sender, bool import)
        {
            var checkbox = (CheckBox)sender;
            var mailboxAsDataContext = checkbox.DataContext;

            if (mailboxAsDataContext is Mailbox mailbox)
            {
                // The entry with Guid.Empty stands for "no mailbox". Checking it unchecks all
                // others. Unchecking it changes nothing directly, and RefreshMailboxes checks it
                // again if no other mailbox is checked.
                if (mailbox.Id == Guid.Empty)
                {
                    if (import)
                    {
                        ResetMailboxes();
                    }
                }
                else
                {
                    _transferDialogViewModel.Mailboxes.First(x => x.Id == mailbox.Id).ImportToScanMacs = import;
                }

                RefreshMailboxes();
            }
        }

        /// <summary>
        /// All mailboxes are unchecked and only the Guid.Empty entry is checked. If that entry is
        /// missing, as with an empty list after a failed load, First throws and the error is only
        /// logged.
        /// </summary>
        private void ResetMailboxes()
        {
            try
            {
                foreach (var mailbox in _transferDialogViewModel.Mailboxes)
                {
                    mailbox.ImportToScanMacs = false;
                }

                _transferDialogViewModel.Mailboxes.First(x => x.Id == Guid.Empty).ImportToScanMacs = true;
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, $"Error resetting mailboxes: {e}");
            }
        }

        /// <summary>
        /// The placeholder is checked exactly when no real mailbox is.
        /// </summary>
        private void SetNoMailboxValue()
        {
            var noMailbox = _transferDialogViewModel.Mailboxes.First(x => x.Id == Guid.Empty);
            noMailbox.ImportToScanMacs = NoMailboxSelectedForImport();
        }

        /// <summary>
        /// True when every checked entry is the placeholder, and also when nothing is checked,
        /// because All is true for an empty sequence. A single checked real mailbox makes it false.
        /// </summary>
        private bool NoMailboxSelectedForImport()
        {
            return _transferDialogViewModel.Mailboxes
                .Where(account => account.ImportToScanMacs)
                .All(account => account.Id == Guid.Empty);
        }

        /// <summary>
        /// Changes only the mail currently selected, not all selected mails.
        /// </summary>
        public void DateTimePicker_DateChanged(DateTime date)
        {
            if (_transferDialogViewModel.SelectedMail != null)
            {
                _transferDialogViewModel.SelectedMail.ImportInformation.Date = date;
            }
        }

        private void SetTransferApp()
        {
            // The stored setting is compared with the numeric value of TransferApp.ScanMacs. Any
            // other stored value selects the specialist application.
            _transferDialogViewModel.TransferToScanMacs = Properties.Settings.Default.TransferApp == (int)TransferApp.ScanMacs;
            Dispatcher.Invoke(() =>
            {
                chkWmDoku.IsChecked = _transferDialogViewModel.TransferToScanMacs;
                chkFachanwendung.IsChecked = !_transferDialogViewModel.TransferToScanMacs;
            });
        }

        private async Task SetScanMacsMailboxes()
        {
            // Loads mailboxes only with the license setting and only once, while the collection is
            // still empty.
            if (Properties.Settings.Default.ScanMacsLicense && _transferDialogViewModel.Mailboxes.Count == 0)
            {
                var response = await GetAllMailboxes();

                if (response is not { Error: null, Status: HttpStatusCode.OK })
                {
                    // Shows the error message when there is one, and the HTTP status otherwise.
                    var notification = $"{response?.Error?.Message ?? response?.Status.ToString()}";
                    Dispatcher.Invoke(() => notificationArea.ShowNotification(notification, NotificationType.Error));
                    // After a failure the collection is replaced by an empty one, so later calls
                    // with the license set try again.
                    _transferDialogViewModel.Mailboxes = new ObservableCollection<Mailbox>();
                    return;
                }
                _transferDialogViewModel.Mailboxes = MetaInformationHelper.GetMailboxesForMailboxResponse(response);
                SetMailboxesForMails(_transferDialogViewModel.TransferredMails, _transferDialogViewModel.Mailboxes);
                // The autoselection runs without a dossier, so at startup only the own mailbox can
                // be checked.
                ApplyAutoselectionToMailboxes();
            }
        }

        /// <summary>
        /// The finally block decides what is stored. An OK response stores its Result in the view
        /// model, while every other outcome clears the prefixes and shows GetErrorMessage. Without
        /// the notary license, Result is null and no request is made.
        /// </summary>
        private async Task SetNotaryPrefixes()
        {
            var response = new NotaryPrefixesResponse();
            try
            {
                if (!Properties.Settings.Default.LicensedWinMacsNotaryDossiers)
                {
                    response.Status = HttpStatusCode.OK;
                    response.Result = null;
                    return;
                }

                if (_transferDialogViewModel.NotaryPrefixes != null)
                {
                    response.Status = HttpStatusCode.OK;
                    return;
                }

                var jwt = TokenCache.GetJwt();
                var apiCall = new ApiCall(new HttpClient());
                response = await apiCall.GetNotaryPrefixes(jwt);
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, "Error fetching notary prefixes from backend.");
                response.Error = new Error { Message = e.Message };
            }
            finally
            {
                if (response.Status == HttpStatusCode.OK)
                {
                    _transferDialogViewModel.NotaryPrefixes = response.Result;
                }
                else
                {
                    _transferDialogViewModel.NotaryPrefixes = null;
                    Dispatcher.Invoke(() =>
                    {
                        var notification = $"Beim Ermitteln der Notariatsnummern ist ein Fehler aufgetreten: {response.GetErrorMessage()}";
                        notificationArea.ShowNotification(notification, NotificationType.Error);
                    });
                }
            }
        }

        private void ClickSettings(object sender, RoutedEventArgs e)
        {
            ViewManager.ShowSettingsView();
            // After the settings view, the user and the target app are read again only if the
            // session is still logged in.
            if (LoginViewModel.Instance.IsLoggedIn)
            {
                SetCurrentUser();
                SetTransferApp();
            }
        }

        /// <summary>
        /// Closing is refused during initialization or an import.
        /// </summary>
        private async void ClickCancel(object sender, RoutedEventArgs e)
        {
            if (!await IsClosingAllowed()) return;
            CloseView();
        }

        /// <summary>
        /// Each folder is deleted on its own, recursively, so a failure on the first does not stop
        /// deletion of the second. Failures are only logged as warnings.
        /// </summary>
        private static void DeleteTempFiles()
        {
            try
            {
                var dir = DirectoryHelper.GetFileDir();
                Directory.Delete(dir, true);
            }
            catch (Exception e)
            {
                // file not found, may happen if last import finish while user closes WM Smartmail
                DI.Resolve<ILogger>().Warn(e, "Could not delete 'Files' folder.");
            }

            try
            {
                var dir = DirectoryHelper.GetFilesPreviewDir();
                Directory.Delete(dir, true);
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Warn(e, "Could not delete 'FilesPreview' folder.");
            }
        }

        private void ClickImportAndDelete(object sender, RoutedEventArgs e)
        {
            if (!Properties.Settings.Default.DontShowConfirmationDialogForImportAndDelete)
            {
                var importAndDeleteConfirmationDialogView = new ImportAndDeleteConfirmationDialogView();
                importAndDeleteConfirmationDialogView.ShowDialog();

                // Only an explicit false cancels. A null dialog result still continues with import
                // and delete.
                if (importAndDeleteConfirmationDialogView.DialogResult == false) return;
            }

            ImportMails(true);
        }

        private void ClickImport(object sender, RoutedEventArgs e)
        {
            ImportMails(false);
        }

        /// <summary>
        /// async void, started from the buttons. The dossier tree is disabled while it runs. Steps:
        /// validate, build DTOs, stop on any failed DTO, import, mark statuses, notify, clean up
        /// each successful mail in Outlook and in the list, reset the dialog, then open the
        /// dossiers.
        /// </summary>
        private async void ImportMails(bool deleteAfterImport)
        {
            if (!await IsImportAllowed()) return;

            _transferDialogViewModel.IsImporting = true;
            treDossiers.IsEnabled = false;

            var selectedMails = GetSelectedMails();

            // backup to restore dossiers after wm smartmail is doing its cleanup after import
            var selectedDossiers = _transferDialogViewModel.SelectedDossiers.ToList();

            // The progress updater is started on a thread-pool thread.
            await Task.Run(() => ConvertProgressUpdater.Start(selectedMails));

            // try to get the import ready--every email-dto has a valid dossier selection
            await _importService.CreateDtos(selectedMails, deleteAfterImport);

            // if not every email-dto contains a valid dossier -> showing an popup
            if (AssignDtoCache.GetFailedDtos().Any())
            {
                var dtoCreationMsg = _notificationService.GetDtoCreationNotification(AssignDtoCache.GetFailedDtos());
                notificationArea.ShowNotification(dtoCreationMsg, NotificationType.Error);

                // On DTO errors nothing is imported. StopImport still clears the caches and resets
                // the dossier selection.
                StopImport();

                return;
            }

            // try to import dto to win-macs (rest-api)
            await _importService.ImportDtos();

            // make a note if an email/attachment was successfully or erroneously imported
            SetImportStatus();

            // create and show the notification about the result of the matching step
            ShowImportNotification();

            // clean up sent email(s)
            foreach (var successfulImport in ImportCache.GetSuccessfulImports())
            {
                // Runs only for successful imports. Category, Outlook deletion and list removal
                // happen in this order, and each rethrows after logging.
                AddImportedCategoryToMailItems(successfulImport.Response);
                DeleteMailItemFromOutlook(successfulImport.Response);
                RemoveImportedMail(successfulImport.Response);
            }

            // StopImport clears SelectedDossiers, which is why the list was copied before the
            // import started.
            StopImport();

            // open imported mails in app
            await OpenDossierInApp(selectedDossiers);
        }

        /// <summary>
        /// Opens the dossiers in the specialist applications through DdeService. Depending on the
        /// OpenInApp setting, it asks first (UponRequest), always opens (Always) or does nothing.
        /// result is created before the try block so the catch can log its values.
        /// </summary>
        private async Task OpenDossierInApp(List<Dossier> dossiers)
        {
            var result = new OpenDossierInAppResponse();
            try
            {
                var openInApp = false;

                // prompt
                if (Properties.Settings.Default.OpenInApp == (int)OpenInApp.UponRequest)
                {
                    var dialog = MessageBox.Show("Möchten Sie die Akte(n) in der Fachanwendung öffnen?",
                        "WM Smartmail",
                        MessageBoxButtons.YesNo);

                    if (dialog == System.Windows.Forms.DialogResult.Yes)
                    {
                        openInApp = true;
                    }
                }

                // always
                if (Properties.Settings.Default.OpenInApp == (int)OpenInApp.Always)
                {
                    openInApp = true;
                }

                if (openInApp)
                {
                    var ddeService = new DdeService(Properties.Settings.Default.WinMacsExePath, Properties.Settings.Default.InsoMacsExePath);

                    result = await ddeService.OpenDossierInApp(dossiers);

                    if (!result.IsSuccess)
                    {
                        notificationArea.ShowNotification("Beim Öffnen der Akten in den Fachanwendungen ist ein unerwarteter Fehler aufgetreten.", NotificationType.Error);
                    }
                }
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, $"Error opening dossier(s) in app(s): WinMACS: {result.WinMacsResult}, InsoMACS: {result.InsoMacsResult}");
                notificationArea.ShowNotification("Beim Öffnen der Akten in den Fachanwendungen ist ein unerwarteter Fehler aufgetreten.", NotificationType.Error);
            }
        }

        /// <summary>
        /// The two attachment loops run first, so the third loop reads each mail's overall status
        /// after its attachments have been marked. The mails are still found through
        /// GetSelectedMails at that point, because only the third loop marks a mail as finished.
        /// </summary>
        private void SetImportStatus()
        {
            // set import status for mail and attachments
            foreach (var successfulImport in ImportCache.GetSuccessfulImports())
            {
                var mail = GetSelectedMails().First(x => x.Id == successfulImport.Response.Email.Id);
                var attachments = mail.GetAllAttachments(true);
                ProcessAttachmentsAfterImport(attachments, ImportStatus.Success);
            }

            foreach (var failedImport in ImportCache.GetFailedImports())
            {
                var mail = GetSelectedMails().First(x => x.Id == failedImport.Response.Email.Id);
                var attachments = mail.GetAllAttachments(true);
                ProcessAttachmentsAfterImport(attachments, ImportStatus.Error);
            }

            // change ui for attachment and mail -> setting success status
            foreach (var import in ImportCache.GetAllImports())
            {
                var mail = GetSelectedMails().First(x => x.Id == import.Response.Email.Id);

                var importStatus = mail.GetImportStatus();
                switch (importStatus)
                {
                    case ImportStatus.Success:
                        mail.ImportStatus = ImportStatus.Success;
                        mail.IsSelected = false;
                        mail.IsImportFinished = true;
                        mail.ImportStatusIcon = "✔";
                        mail.LabelColor = ThemeHelper.GetLabelColor(ImportStatus.Success);
                        break;
                    case ImportStatus.Error:
                        mail.ImportStatus = ImportStatus.Error;
                        mail.IsSelected = false;
                        mail.IsImportFinished = true;
                        mail.ImportStatusIcon = "🞭";
                        mail.LabelColor = ThemeHelper.GetLabelColor(ImportStatus.Error);
                        break;
                }

                // With IsImportFinished now true, this always unchecks the mail and refreshes the
                // tree.
                SetThreeStateCheckboxValueForMail(mail);
            }

            RefreshEmailTreeView();
        }

        /// <summary>
        /// Only items still flagged for import get the status. The flag is cleared afterwards so
        /// they are not selected again.
        /// </summary>
        private static void ProcessAttachmentsAfterImport(List<EmailAttachment> attachments, ImportStatus importStatus)
        {
            foreach (var attachment in attachments.Where(attachment => attachment.IsSelectedForImport))
            {
                attachment.ImportStatus = importStatus;
                attachment.IsImportFinished = true;
                attachment.ImportStatusIcon = importStatus == ImportStatus.Success ? "✔" : "🞭";
                attachment.LabelColor = ThemeHelper.GetLabelColor(importStatus);
                attachment.IsSelectedForImport = false;
            }
        }

        private void ShowImportNotification()
        {
            var notification = _notificationService.GetImportNotification(ImportCache.GetAllImports(), ImportCache.GetFailedImports());
            // The notification is a success only when the failed-import list is empty.
            var notificationType = ImportCache.GetFailedImports().Count == 0 ? NotificationType.Success : NotificationType.Error;

            notificationArea.ShowNotification(notification, notificationType);
        }

        private void StopImport()
        {
            // Does nothing unless an import is running, so calling it again, for example from
            // CloseView, is harmless.
            if (!_transferDialogViewModel.IsImporting) return;

            progressBarMain.Hide();

            ClearImportCaches();

            ResetDossierSelection();
            ResetDossierProposals();
            ResetDossierInformation();
            ResetSearchBox();

            _transferDialogViewModel.IsImporting = false;
            treDossiers.IsEnabled = true;
        }

        private void ResetSearchBox()
        {
            Dispatcher.Invoke(() => { boxSearch.Clear(); });
        }

        /// <summary>
        /// Errors are logged and rethrown to the import loop.
        /// </summary>
        private void AddImportedCategoryToMailItems(AssignResponse assignResponse)
        {
            try
            {
                var mail = _transferDialogViewModel.TransferredMails.First(x => x.Id == assignResponse.Email.Id);
                mail.MailItem.AddImportedCategory();
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, "Error adding imported category to mail items.");
                throw;
            }
        }

        private void DeleteMailItemFromOutlook(AssignResponse assignResponse)
        {
            try
            {
                // Deletes the Outlook item only when the import was requested with deletion.
                if (assignResponse.Email.DeleteAfterImport)
                {
                    var mail = _transferDialogViewModel.TransferredMails.First(x => x.Id == assignResponse.Email.Id);
                    mail.MailItem.Delete();
                }
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, "Error while deleting MailItem after successful import.");
                throw;
            }
        }

        /// <summary>
        /// Checks run in order and the first failing one shows its notice. The order is: login, any
        /// selected mail, unfinished items present, dossier present where needed, password check
        /// finished, and, for the ScanMacs target with the license set, no locked attachments.
        /// </summary>
        private async Task<bool> IsImportAllowed()
        {
            notificationArea.HideNotification();

            if (!LoginHelper.CheckLogin())
            {
                return false;
            }

            var selectedMails = GetSelectedMails();

            if (!selectedMails.Any())
            {
                notificationArea.ShowNotification("Bitte wählen Sie mindestens eine E-Mail aus, um den Import vorzunehmen.", NotificationType.Notice);
                return false;
            }

            if (selectedMails.All(x => x.IsImportFinished))
            {
                notificationArea.ShowNotification("Alle ausgewählten Mails bzw. Anhänge wurden bereits importiert.", NotificationType.Success);
                return false;
            }

            if (!GetSelectedAttachments().Any())
            {
                notificationArea.ShowNotification("Alle ausgewählten Mails bzw. Anhänge wurden bereits importiert.", NotificationType.Success);
                return false;
            }

            foreach (var mail in selectedMails)
            {
                if (ImportHelper.NoDossierSelectedIfNecessary(mail))
                {
                    notificationArea.ShowNotification("Bitte wählen Sie für die Übergabe an die Fachanwendung eine Akte aus.", NotificationType.Notice);
                    return false;
                }
            }

            foreach (var mail in selectedMails)
            {
                if (!mail.IsPasswordProtectionEvaluationFinished())
                {
                    notificationArea.ShowNotification("Bitte warten Sie, bis die Überprüfung der Anhänge auf Passwortschutz abgeschlossen ist.", NotificationType.Notice);
                    return false;
                }
            }

            if (Properties.Settings.Default.ScanMacsLicense && _transferDialogViewModel.TransferToScanMacs)
            {
                foreach (var mail in selectedMails)
                {
                    var hasLockedAttachments = mail.HasLockedAttachments();
                    if (hasLockedAttachments)
                    {
                        notificationArea.ShowNotification(
                            "Bitte entsperren Sie alle passwort-geschützten Anhänge oder wählen Sie die Option \"Passwortschutz bei Import behalten\", um den Import vorzunehmen.",
                            NotificationType.Notice);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// For import-with-delete, the mail is removed from the tree list and from
        /// TransferDialogCache. The selection is cleared so no panel still refers to it.
        /// </summary>
        private void RemoveImportedMail(AssignResponse assignResponse)
        {
            try
            {
                if (assignResponse.Email.DeleteAfterImport)
                {
                    var mail = _transferDialogViewModel.TransferredMails.First(x => x.Id == assignResponse.Email.Id);
                    _transferDialogViewModel.TransferredMails.Remove(mail);
                    TransferDialogCache.Remove(new List<MailItem> { mail.MailItem });

                    _transferDialogViewModel.SelectedMail = null;
                    _transferDialogViewModel.SelectedAttachment = null;
                    mail.Delete();
                }
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Error(e, "Error while deleting successfully imported mail from TransferDialogView.");
                throw;
            }
        }

        /// <summary>
        /// IsClosingAllowed contains no await, so it finishes synchronously and e.Cancel is set
        /// before this handler returns.
        /// </summary>
        private async void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!await IsClosingAllowed()) e.Cancel = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Runs the same cleanup as the cancel button once the window has closed.
            CloseView();
        }

        private async Task<bool> IsClosingAllowed()
        {
            if (TaskInit is { IsCompleted: false })
            {
                // Blocks the calling thread for one second to give initialization a chance to
                // finish before closing is refused.
                Thread.Sleep(1000);
                if (TaskInit is { IsCompleted: false })
                {
                    Dispatcher.Invoke(() => notificationArea.ShowNotification("Während der Initialisierung kann WM Smartmail nicht geschlossen werden.", NotificationType.Notice));
                    return false;
                }
            }

            if (_transferDialogViewModel.IsImporting)
            {
                Dispatcher.Invoke(() => notificationArea.ShowNotification("Während eines Importvorgangs kann WM Smartmail nicht geschlossen werden.", NotificationType.Notice));
                return false;
            }

            return true;
        }

        private void SetCurrentUser()
        {
            // An empty or whitespace user name is shown as "not logged in".
            if (string.IsNullOrWhiteSpace(Properties.Settings.Default.CurrentUser))
            {
                _transferDialogViewModel.CurrentUser = "nicht angemeldet";
            }
            else
            {
                _transferDialogViewModel.CurrentUser = Properties.Settings.Default.CurrentUser;
            }
        }

        private bool IsImageType()
        {
            // Reads SelectedAttachment, so it must only be called after an attachment has been
            // selected.
            var fileType = _transferDialogViewModel.SelectedAttachment.FileType;
            return _imageTypes.Any(type => type == fileType);
        }

        /// <summary>
        /// Called after a 401. Without saved credentials it logs out at once. Otherwise it logs in
        /// again with the saved credentials and, on OK, stores the new token in the settings and in
        /// TokenCache. Any other status also logs out and returns false.
        /// </summary>
        private async Task<bool> RetryLogin()
        {
            if(!Properties.Settings.Default.RememberLogin)
            {
                Logout();
                return false;
            }

            var loginResponse = await LoginHelper.LoginWithSavedCredentials();
            if (loginResponse.Status == HttpStatusCode.OK)
            {
                // update settings and cache
                SettingsService.SaveSettings(loginResponse.Token, loginResponse.UserName, loginResponse.UserPassword);
                TokenCache.SetJwt(loginResponse.Token);

                LoginViewModel.Instance.IsLoggedIn = true;

                return true;
            }

            Logout();
            return false;
        }

        /// <summary>
        /// Ends the session, shows the login view and closes this window, which raises its Closing
        /// and Closed handlers.
        /// </summary>
        private void Logout()
        {
            LoginHelper.LogoutCurrentUser();
            MessageBox.Show("Ihre Sitzung ist abgelaufen. Bitte loggen Sie sich erneut ein.", "WM Smartmail");
            ViewManager.LoginView = new LoginView();
            ViewManager.LoginView.Show();

            Close();
        }

        /// <summary>
        /// While searching, proposals are cleared and new searches are blocked. The grid is Hidden
        /// rather than Collapsed, so it keeps its layout space. Afterwards the grid becomes visible
        /// again whatever the result.
        /// </summary>
        private void ProgressBarDossiers(bool isShown)
        {
            if (isShown)
            {
                _transferDialogViewModel.IsSearchAllowed = false;
                _transferDialogViewModel.DossierProposals = null;
                treDossiers.ItemsSource = null;
                gridDossiers.Visibility = Visibility.Hidden;
                progressBarDossiers.Show("Suche Akten...");
            }
            else
            {
                _transferDialogViewModel.IsSearchAllowed = true;
                progressBarDossiers.Hide();
                gridDossiers.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Shares progressBarMain with the password check and the import, so hiding here hides
        /// whatever that bar shows at the time.
        /// </summary>
        private void ProgressBarImportHistory(bool isShown)
        {
            if (isShown)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    progressBarMain.Show("Lade Importhistorie für E-Mails...");
                }));
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    progressBarMain.Hide();
                }));
            }
        }

        /// <summary>
        /// Same shared progress bar as ProgressBarImportHistory, queued without waiting.
        /// </summary>
        private void ProgressBarPasswordProtection(bool isShown)
        {
            if (isShown)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    progressBarMain.Show("Überprüfe E-Mail-Anhänge auf Passwortschutz...");
                }));
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    progressBarMain.Hide();
                }));
            }
        }

        /// <summary>
        /// The edit dialog is modal. The tree is refreshed afterwards to show a changed password
        /// state.
        /// </summary>
        private void EncryptionStatus_Click(object sender, MouseButtonEventArgs e)
        {
            var image = (Image)sender;

            var attachmentAsDataContext = image.DataContext;

            if (attachmentAsDataContext is EmailAttachment emailAttachment)
            {
                var editAttachmentDialogView = new EditAttachmentDialogView(emailAttachment);
                editAttachmentDialogView.ShowDialog();
                RefreshEmailTreeView();
            }
        }

        /// <summary>
        /// Same as EncryptionStatus_Click for any control whose DataContext is an attachment.
        /// </summary>
        private void EditAttachment_Click(object sender, EventArgs e)
        {
            if (sender is Control control)
            {
                var attachmentAsDataContext = control.DataContext;

                if (attachmentAsDataContext is EmailAttachment emailAttachment)
                {
                    var editAttachmentDialogView = new EditAttachmentDialogView(emailAttachment);
                    editAttachmentDialogView.ShowDialog();
                    RefreshEmailTreeView();
                }
            }
        }

        /// <summary>
        /// The order matters: stop any import, clear the static caches, delete temp files, save the
        /// window size, then close. The view model and the ViewManager reference are dropped at the
        /// end. Errors are logged and rethrown.
        /// </summary>
        private void CloseView()
        {
            try
            {
                StopImport();
                ClearAllCaches();
                DeleteTempFiles();
                SettingsService.SaveTransferDialogViewSize(Height, Width);
                Close();
                _transferDialogViewModel = null;
                ViewManager.TransferDialogView = null;
                IsOpen = false;
            }

            catch (Exception ex)
            {
                DI.Resolve<ILogger>().Log(LogLevel.Error, $"Error closing view: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Clears the static transfer cache as well as the import caches. Both outlive this window
        /// unless cleared here.
        /// </summary>
        private static void ClearAllCaches()
        {
            ClearImportCaches();
            TransferDialogCache.Clear();
        }

        /// <summary>
        /// Clears the static DTO and import result caches that ImportMails reads.
        /// </summary>
        private static void ClearImportCaches()
        {
            AssignDtoCache.Clear();
            ImportCache.Clear();
        }
    }
}
