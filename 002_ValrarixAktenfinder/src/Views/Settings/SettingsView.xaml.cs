/*
 * Code-behind for an Outlook add-in's settings window. It binds a SettingsViewModel as the
 * DataContext and copies control changes into it; most edits are written to Settings.Default only
 * when Save succeeds. The constructor creates the view model and its services, then queues a
 * Loaded-priority callback that sets _isInitialized, so selection handlers that fire during
 * startup binding do nothing. Saving runs in a fixed order: SaveSettings checks and stores the
 * backend address and port, checks the executable path for the chosen app, stores the theme, and
 * then SaveUserSpecificSettings stores the rest, but only when the user is logged in. Other
 * buttons download logs, restore the default backend config, or reset settings while keeping the
 * login and licence values. Every close path ends in CloseView.
 */
using NLog;
using Valrarix.Aktenfinder.Api;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.Outlook;
using Valrarix.Aktenfinder.Properties;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Aktenfinder.UI;
using Valrarix.Aktenfinder.Update;
using Valrarix.Aktenfinder.Util;
using Valrarix.Aktenfinder.Views.Settings;
using Valrarix.Components.DependencyInjection;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ComboBox = System.Windows.Controls.ComboBox;
using ListBox = System.Windows.Controls.ListBox;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using TextBox = System.Windows.Controls.TextBox;

namespace Valrarix.Aktenfinder.Views.Settings
{
    using Settings = Valrarix.Aktenfinder.Properties.Settings;

    /// <summary>
    /// Interaktionslogik für SettingsView.xaml
    /// </summary>
    public partial class SettingsView
    {
        /// <summary>
        /// Serves as the DataContext. Handlers write control values into it, and SaveSettings and
        /// SaveUserSpecificSettings read them back when persisting.
        /// </summary>
        private readonly SettingsViewModel _settingsViewModel;
        private readonly BackendConfigService _backendConfigService;
        private readonly UpdateService _updateService;
        private readonly LogDownloadService _logDownloadService;
        /// <summary>
        /// Set by any monitor combo box change. SaveUserSpecificSettings reads it so store settings
        /// are saved and mail handlers refreshed only after a real edit, then clears it.
        /// </summary>
        private bool _monitoredStoresChanged;
        /// <summary>
        /// Stays false until the queued Loaded-priority callback in the constructor runs. The Theme
        /// and MonitoredStores handlers return early while it is false, so the SelectionChanged
        /// events raised as bindings fill the combo boxes neither show a notice nor mark stores as
        /// changed.
        /// </summary>
        private bool _isInitialized;

        public SettingsView()
        {
            // Runs before InitializeComponent, so whatever it applies is already in place while
            // the XAML is loaded.
            ThemeHelper.SetFallback(this);

            InitializeComponent();
            ThemeHelper.SetTheme(this, false);  // to avoid nondeterministic issues with XAML brushes, we set themed brushes via code
            ThemeHelper.SetBorder(this);
            _settingsViewModel = new SettingsViewModel();
            _backendConfigService = new BackendConfigService();
            _updateService = new UpdateService();
            _logDownloadService = new LogDownloadService();
            DataContext = _settingsViewModel;


            // A missing or blank user name is replaced by placeholder text in the view model only;
            // Settings.Default is not touched.
            if (string.IsNullOrWhiteSpace(_settingsViewModel.CurrentUser))
            {
                _settingsViewModel.CurrentUser = "nicht angemeldet";
            }

            // DispatcherPriority.Loaded is lower than DataBind and Render, so this callback runs
            // after the pending binding and layout work. Only then are user-driven selection
            // changes handled.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() =>
            {
                _isInitialized = true;

                // Shows an error banner once the window is up if any Outlook store could not be
                // read. The count is shown in the message.
                if (OutlookService.GetFailedStoresCount() > 0)
                {
                    var message =
                        $"Nicht alle E-Mail-Postfächer ({OutlookService.GetFailedStoresCount()}) konnten richtig ermittelt werden.";
                    notificationArea.ShowNotification(message, NotificationType.Error);
                }
            }));
        }

        /// <summary>
        /// Called from outside when login state changes. IsLoggedIn is set before the visibility
        /// refresh, and it also decides whether SaveUserSpecificSettings stores anything.
        /// </summary>
        public void Update(bool isLoggedIn)
        {
            _settingsViewModel.IsLoggedIn = isLoggedIn;
            _settingsViewModel.SetMailboxSettingsVisibilityValue();
        }

        /// <summary>
        /// The selected index is kept as the theme value but is saved only in SaveSettings. The
        /// restart notice is skipped for the initial selection during startup.
        /// </summary>
        private void Theme_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!_isInitialized) { return; }

            notificationArea.ShowNotification("Bei Theme-Änderungen ist ein Neustart von Outlook erforderlich, damit diese angewendet werden.", NotificationType.Notice);

            var comboBox = (ComboBox)sender;
            _settingsViewModel.Theme = comboBox.SelectedIndex;
        }

        /// <summary>
        /// Async void handler. Login continues only if the connection test passes and the update
        /// check returns true; a null update result counts as false, and the window stays open. The
        /// settings window closes before LoginHelper.CheckLogin runs.
        /// </summary>
        private async void Login_Click(object sender, RoutedEventArgs e)
        {
            if (!await _backendConfigService.TestConnection())
                return;

            if (await _updateService.CheckForUpdates() ?? false)
            {
                CloseView();
                LoginHelper.CheckLogin();
            }
        }

        /// <summary>
        /// Logging out also closes any open transfer dialog and clears its ViewManager reference
        /// before closing this window.
        /// </summary>
        private void Logout_Click(object sender, RoutedEventArgs e)
        {
            LoginHelper.LogoutCurrentUser();

            ((Window)ViewManager.TransferDialogView)?.Close();
            ViewManager.TransferDialogView = null;

            CloseView();
        }

        /// <summary>
        /// The combo box sits inside a store's ListBoxItem, so the parent item's DataContext gives
        /// the OutlookStore to update. The selected index is cast straight to MonitorSetting, so
        /// the combo entries must follow the enum's value order.
        /// </summary>
        private void MonitoredStores_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!_isInitialized) { return; }

            _monitoredStoresChanged = true;

            var comboBox = (ComboBox)sender;
            var item = UIHelper.GetParentItem<ListBoxItem>(comboBox);

            if (item.DataContext is OutlookStore outlookStore)
            {
                outlookStore.MonitorSetting = (MonitorSetting)comboBox.SelectedIndex;
            }
        }

        /// <summary>
        /// Each Checked/Unchecked pair writes the view model only when its value differs, which
        /// avoids a redundant set when the binding has already updated it. The subject and body
        /// pairs then re-run CheckDossierSearchConfig.
        /// </summary>
        private void SearchSubject_Checked(object sender, RoutedEventArgs e)
        {
            if (!_settingsViewModel.SearchSubject)
            {
                _settingsViewModel.SearchSubject = true;
            }

            CheckDossierSearchConfig();
        }

        private void SearchSubject_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_settingsViewModel.SearchSubject)
            {
                _settingsViewModel.SearchSubject = false;
            }

            CheckDossierSearchConfig();
        }

        private void SearchBody_Checked(object sender, RoutedEventArgs e)
        {
            if (!_settingsViewModel.SearchBody)
            {
                _settingsViewModel.SearchBody = true;
            }

            CheckDossierSearchConfig();
        }

        private void SearchBody_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_settingsViewModel.SearchBody)
            {
                _settingsViewModel.SearchBody = false;
            }

            CheckDossierSearchConfig();
        }

        /// <summary>
        /// Same guarded write as the other checkbox pairs, without a follow-up notice.
        /// </summary>
        private void SearchExRefNrs_Checked(object sender, RoutedEventArgs e)
        {
            if (!_settingsViewModel.SearchExRefNrs)
            {
                _settingsViewModel.SearchExRefNrs = true;
            }
        }

        private void SearchExRefNrs_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_settingsViewModel.SearchExRefNrs)
            {
                _settingsViewModel.SearchExRefNrs = false;
            }
        }

        /// <summary>
        /// After either change, CheckSearchAllDossiersConfig warns when the option ends up off.
        /// </summary>
        private void SearchActiveDossiersOnly_Checked(object sender, RoutedEventArgs e)
        {
            if (!_settingsViewModel.SearchActiveDossiersOnly)
            {
                _settingsViewModel.SearchActiveDossiersOnly = true;
            }

            CheckSearchAllDossiersConfig();
        }

        private void SearchActiveDossiersOnly_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_settingsViewModel.SearchActiveDossiersOnly)
            {
                _settingsViewModel.SearchActiveDossiersOnly = false;
            }

            CheckSearchAllDossiersConfig();
        }

        /// <summary>
        /// Warns only when subject and body search are both off. Dispatcher.Invoke runs the notice
        /// on the UI thread and, when already on it, runs it straight away.
        /// </summary>
        private void CheckDossierSearchConfig()
        {
            if (!_settingsViewModel.SearchSubject && !_settingsViewModel.SearchBody)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    notificationArea.ShowNotification("Wenn weder die Option 'E-Mail-Betreff durchsuchen' noch 'E-Mail-Inhalt durchsuchen' aktiviert sind, werden Aktentreffer nur über E-Mail-Adressen gefunden.", NotificationType.Notice);
                }));
            }
        }

        /// <summary>
        /// Warns about slower searches whenever searching is not limited to active dossiers.
        /// </summary>
        private void CheckSearchAllDossiersConfig()
        {
            if (!_settingsViewModel.SearchActiveDossiersOnly)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    notificationArea.ShowNotification("Die Suche nach allen Akten ist möglicherweise langsamer als die Suche nach nur aktiven Akten.", NotificationType.Notice);
                }));
            }
        }

        /// <summary>
        /// SelectedIndex -1 means nothing is selected. Index 0 cannot move up. Example: index 2 is
        /// removed, reinserted at 1, and the selection moves to 1, so repeated clicks keep moving
        /// the same entry. SetDossiersOrder then rebuilds the order string from
        /// boxDossierOrder.Items, which assumes the list box shows DossierTypes in the same order.
        /// </summary>
        private void ClickUp(object sender, RoutedEventArgs e)
        {
            var index = boxDossierOrder.SelectedIndex;
            if (index == -1)
                return;

            if (index > 0)
            {
                var currType = _settingsViewModel.DossierTypes[index];
                _settingsViewModel.DossierTypes.RemoveAt(index);
                _settingsViewModel.DossierTypes.Insert(index - 1, currType);

                boxDossierOrder.SelectedIndex = index - 1;

                SetDossiersOrder();
            }
        }

        /// <summary>
        /// Mirror of ClickUp. The last index (Count - 1) cannot move down; with 4 entries, index 3
        /// stays put and indices 0 to 2 move to index + 1.
        /// </summary>
        private void ClickDown(object sender, RoutedEventArgs e)
        {
            var index = boxDossierOrder.SelectedIndex;
            if (index == -1)
                return;

            if (index < _settingsViewModel.DossierTypes.Count - 1)
            {
                var currType = _settingsViewModel.DossierTypes[index];
                _settingsViewModel.DossierTypes.RemoveAt(index);
                _settingsViewModel.DossierTypes.Insert(index + 1, currType);

                boxDossierOrder.SelectedIndex = index + 1;

                SetDossiersOrder();
            }
        }

        /// <summary>
        /// Stores the raw index. IsValidOpenInAppSettings compares boxOpenInApp.SelectedIndex with
        /// OpenInAppType values, so the entries must follow that enum's order.
        /// </summary>
        private void BoxOpenApp_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            _settingsViewModel.OpenInApp = comboBox.SelectedIndex;
        }
        private void BoxTransferApp_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            _settingsViewModel.TransferApp = comboBox.SelectedIndex;
        }

        private void FileConvertQuality_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            _settingsViewModel.FileConvertQuality = comboBox.SelectedIndex;
        }

        /// <summary>
        /// An empty result means the dialog was cancelled, so the path already set stays as it is.
        /// </summary>
        private void ChooseWinMacsPath_Click(object sender, RoutedEventArgs e)
        {
            var filepath = SelectExeFilePath();

            if (!string.IsNullOrWhiteSpace(filepath))
            {
                _settingsViewModel.WinmacsExePath = filepath;
            }
        }

        private void ChooseInsoMacsPath_Click(object sender, RoutedEventArgs e)
        {
            var filepath = SelectExeFilePath();

            if (!string.IsNullOrWhiteSpace(filepath))
            {
                _settingsViewModel.InsomacsExePath = filepath;
            }
        }

        /// <summary>
        /// Returns string.Empty unless the dialog returns OK. The filter only lists .exe files.
        /// </summary>
        private static string SelectExeFilePath()
        {
            string filepath = string.Empty;
            var file = new System.Windows.Forms.OpenFileDialog
            {
                Filter = "Executable Files (*.exe)|*.exe"
            };

            var result = file.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                filepath = file.FileName;
            }

            return filepath;
        }

        /// <summary>
        /// Guarded write as in the other checkbox pairs; persisted in SaveUserSpecificSettings.
        /// </summary>
        private void ChkSelectEmbedded_Checked(object sender, RoutedEventArgs e)
        {
            if (!_settingsViewModel.SelectEmbedded)
            {
                _settingsViewModel.SelectEmbedded = true;
            }
        }

        private void ChkSelectEmbedded_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_settingsViewModel.SelectEmbedded)
            {
                _settingsViewModel.SelectEmbedded = false;
            }
        }

        /// <summary>
        /// Guarded write. SaveUserSpecificSettings persists it only when the ScanMacsLicense
        /// setting is true.
        /// </summary>
        private void AutoselectDossierClerkMailbox_Checked(object sender, RoutedEventArgs e)
        {
            if (!_settingsViewModel.AutoselectDossierClerkMailbox)
            {
                _settingsViewModel.AutoselectDossierClerkMailbox = true;
            }
        }

        private void AutoselectDossierClerkMailbox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_settingsViewModel.AutoselectDossierClerkMailbox)
            {
                _settingsViewModel.AutoselectDossierClerkMailbox = false;
            }
        }

        private void AutoselectOwnMailbox_Checked(object sender, RoutedEventArgs e)
        {
            if (!_settingsViewModel.AutoselectOwnMailbox)
            {
                _settingsViewModel.AutoselectOwnMailbox = true;
            }
        }

        private void AutoselectOwnMailbox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_settingsViewModel.AutoselectOwnMailbox)
            {
                _settingsViewModel.AutoselectOwnMailbox = false;
            }
        }

        /// <summary>
        /// Order: disable the button and show progress, make sure the local file directory exists,
        /// ask for a target folder, fetch the logs, then save the "ZIP" entry. Every return,
        /// including an early one, passes through the finally block, which re-enables the button
        /// and hides the progress bar.
        /// </summary>
        private async void DownloadLogs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    btnDownloadLogs.IsEnabled = false;
                    progressBar.Show("Lade Log-Dateien herunter...");
                });

                // Directory.CreateDirectory does nothing if the directory already exists.
                Directory.CreateDirectory(DirectoryHelper.GetFileDir());

                using (var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    folderBrowserDialog.Description = "Wählen Sie den Speicherort für die Log-Dateien:";
                    var dialogResult = folderBrowserDialog.ShowDialog();
                    string saveDir;
                    // Cancelling the dialog or choosing an empty path is reported as an error and
                    // ends the method before any logs are fetched.
                    if (dialogResult == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(folderBrowserDialog.SelectedPath))
                    {
                        saveDir = folderBrowserDialog.SelectedPath;
                    }
                    else
                    {
                        Dispatcher.Invoke(() =>
                        {
                            var message = $"Beim Speichern der Log-Dateien ist ein Fehler aufgetreten. {"Es wurde kein Speicherort ausgewählt."}";
                            notificationArea.ShowNotification(message, NotificationType.Error);
                        });
                        return;
                    }

                    // A failed result carries an Error whose message is appended to the notice; no
                    // file is written.
                    var getLogFilesResult = await _logDownloadService.GetLogFiles();
                    if (!getLogFilesResult.IsSuccess)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            var message = $"Beim Speichern der Log-Dateien ist ein Fehler aufgetreten. {getLogFilesResult.Error.Message}";
                            notificationArea.ShowNotification(message, NotificationType.Error);
                        });
                        return;
                    }

                    string savedFilePath;
                    try
                    {
                        // The name contains the machine name and today's date in dd.MM.yyyy form.
                        // Saving the same day on the same machine gives the same name.
                        var fileName = $"WM_Smartmail_Logs_{Environment.MachineName}_{DateTime.Today:dd.MM.yyyy}.zip";
                        var savePath = Path.Combine(saveDir, fileName);

                        // The result is a list of pairs whose second item is a type tag; only the
                        // first entry tagged "ZIP" is saved, and its first item holds the bytes.
                        var zipFile = getLogFilesResult.Result.FirstOrDefault(x => x.Item2 == "ZIP")?.Item1;
                        // The returned path is what the success notice shows.
                        savedFilePath = FileHelper.SaveByteArrayToFile(zipFile, savePath, false);

                    }
                    catch (Exception ex)
                    {
                        // This inner catch reports save failures only; the outer catch covers the
                        // folder dialog, directory creation and fetch steps.
                        DI.Resolve<ILogger>().Error(ex, "Error saving log files as zip file.");
                        Dispatcher.Invoke(() =>
                        {
                            var message = $"Beim Speichern der Log-Dateien ist ein Fehler aufgetreten. {ex.Message}";
                            notificationArea.ShowNotification(message, NotificationType.Error);
                        });
                        return;
                    }

                    Dispatcher.Invoke(() =>
                    {
                        notificationArea.ShowNotification($"Die Log-Dateien wurden erfolgreich unter '{savedFilePath}' gespeichert.", NotificationType.Success);
                    });
                }
            }
            catch (Exception ex)
            {
                DI.Resolve<ILogger>().Error(ex, "Error saving log files.");
                Dispatcher.Invoke(() =>
                {
                    var message = $"Beim Speichern der Log-Dateien ist ein Fehler aufgetreten. {ex.Message}";
                    notificationArea.ShowNotification(message, NotificationType.Error);
                });
            }
            finally
            {
                // Runs on every exit path, so the button is re-enabled even after an early return
                // or an exception.
                Dispatcher.Invoke(() =>
                {
                    btnDownloadLogs.IsEnabled = true;
                    progressBar.Hide();
                });
            }
        }

        private void RenameTerms_Click(object sender, RoutedEventArgs e)
        {
            new CustomDialogs.RenameTermsDialogView().ShowDialog();
        }

        private void ClickCancel(object sender, RoutedEventArgs e)
        {
            CloseView();
        }

        /// <summary>
        /// The window closes only when SaveSettings returns true. On a validation failure it stays
        /// open with the error banner, and the progress bar is hidden in both cases.
        /// </summary>
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            progressBar.Show("Speichern...");
            if (await SaveSettings())
            {
                CloseView();
            }
            progressBar.Hide();
        }

        /// <summary>
        /// RestoreDefault is synchronous. On success the view model reloads its backend fields so
        /// the text boxes show the restored values.
        /// </summary>
        private void RestoreDefaultConfig_Click(object sender, RoutedEventArgs e)
        {
            progressBar.Show("Speichern...");
            if (_backendConfigService.RestoreDefault())
            {
                notificationArea.ShowNotification("Die Standard Backendkonfiguration wurde erfolgreich wiederhergestellt.", NotificationType.Success);

                _settingsViewModel.RefreshBackendConfig();
            }
            else
            {
                notificationArea.ShowNotification("Beim Wiederherstellen der Standard Backend Konfiguration ist ein Fehler aufgetreten.", NotificationType.Error);
            }
            progressBar.Hide();
        }

        /// <summary>
        /// The steps stop at the first failure and return false. The backend config is saved before
        /// the executable path check, so a failing path check still leaves the new backend config
        /// saved. The theme is saved whether or not the user is logged in.
        /// </summary>
        private async Task<bool> SaveSettings()
        {
            var addressInput = txtBackendAddress.Text.Trim();
            var portInput = txtBackendPort.Text.Trim();
            var isHttps = chkIsHttps.IsChecked ?? false;

            if (string.IsNullOrWhiteSpace(addressInput))
            {
                notificationArea.ShowNotification("Die angegebene Adresse für Valrarix Application Server darf nicht leer sein.", NotificationType.Error);
                return false;
            }

            if (string.IsNullOrWhiteSpace(portInput))
            {
                notificationArea.ShowNotification("Der angegebene Port für Valrarix Application Server darf nicht leer sein.", NotificationType.Error);
                return false;
            }

            // Trimmed input is parsed as an int; " 8443 " becomes 8443, while "84a3" fails. There
            // is no check on the number's range.
            var success = int.TryParse(portInput, out var port);
            if (!success)
            {
                notificationArea.ShowNotification("Der angegebene Port für Valrarix Application Server ist ungültig.", NotificationType.Error);
                return false;
            }

            if (!await _backendConfigService.SaveBackendConfig(addressInput, port, isHttps))
            {
                notificationArea.ShowNotification("Beim Speichern der Backend Konfiguration ist ein Fehler aufgetreten.", NotificationType.Error);
                return false;
            }

            if (!IsValidOpenInAppSettings())
            {
                notificationArea.ShowNotification("Wenn die Einstellung 'Akte in Fachanwendung öffnen' aktiviert ist, muss der Pfad zur exe-Datei der Fachanwendung angegeben werden.", NotificationType.Error);
                return false;
            }

            Settings.Default.Theme = _settingsViewModel.Theme;
            Settings.Default.Save();

            // Only runs after every check has passed; it does nothing when the user is logged out.
            SaveUserSpecificSettings();

            return true;
        }

        /// <summary>
        /// Returns true unless one of the two app types is selected. Each licence is then checked
        /// on its own: with the first type selected, a set InsoMacsLicense and a blank
        /// InsomacsExePath still return false.
        /// </summary>
        private bool IsValidOpenInAppSettings()
        {
            if (boxOpenInApp.SelectedIndex != (int)OpenInAppType.WinMacs && boxOpenInApp.SelectedIndex != (int)OpenInAppType.InsoMacs)
                return true;

            if (Settings.Default.WinMacsLicense && string.IsNullOrWhiteSpace(_settingsViewModel.WinmacsExePath))
                return false;

            if (Settings.Default.InsoMacsLicense && string.IsNullOrWhiteSpace(_settingsViewModel.InsomacsExePath))
                return false;

            return true;
        }

        /// <summary>
        /// Everything here needs IsLoggedIn. The file-convert settings are read, changed and saved
        /// back, so fields other than Quality keep their stored values. Executable paths and
        /// mailbox options are copied only when their licence flag is true. A single
        /// Settings.Default.Save at the end persists them all.
        /// </summary>
        private void SaveUserSpecificSettings()
        {
            if (_settingsViewModel.IsLoggedIn)
            {
                if (_monitoredStoresChanged)
                {
                    DI.Resolve<ILogger>().Info($"Monitored stores settings changed.");
                    // Mail monitoring handlers are refreshed right after saving, so they pick up
                    // the new per-store settings.
                    SettingsService.SaveMonitoredStoresSettings(_settingsViewModel.OutlookStores);
                    Globals.ThisAddIn.RefreshEventHandlersForMailMonitoring();
                    _monitoredStoresChanged = false;
                }

                Settings.Default.SearchSubject = _settingsViewModel.SearchSubject;
                Settings.Default.SearchBody = _settingsViewModel.SearchBody;
                Settings.Default.SearchExternalRefNrs = _settingsViewModel.SearchExRefNrs;
                Settings.Default.SearchActiveDossiersOnly = _settingsViewModel.SearchActiveDossiersOnly;
                Settings.Default.DossiersOrder = _settingsViewModel.DossiersOrder;
                Settings.Default.OpenInApp = _settingsViewModel.OpenInApp;
                Settings.Default.TransferApp = _settingsViewModel.TransferApp;

                var fileConvert = SettingsService.GetFileConvert();
                fileConvert.Quality = _settingsViewModel.FileConvertQuality;
                SettingsService.SaveFileConvert(fileConvert);

                Settings.Default.SelectEmbedded = _settingsViewModel.SelectEmbedded;

                if (Settings.Default.WinMacsLicense)
                {
                    Settings.Default.WinMacsExePath = _settingsViewModel.WinmacsExePath;
                }

                if (Settings.Default.InsoMacsLicense)
                {
                    Settings.Default.InsoMacsExePath = _settingsViewModel.InsomacsExePath;
                }

                if (Settings.Default.ScanMacsLicense)
                {
                    Settings.Default.AutoselectDossierClerkMailbox = _settingsViewModel.AutoselectDossierClerkMailbox;
                    Settings.Default.AutoselectOwnMailbox = _settingsViewModel.AutoselectOwnMailbox;
                }

                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Joins each item's Type with ", ", e.g. items A, B, C give "A, B, C". An empty list gives
        /// an empty string.
        /// </summary>
        private void SetDossiersOrder()
        {
            string order = string.Empty;
            foreach (var x in boxDossierOrder.Items)
            {
                var type = ((DossierTypeModel)x).Type;

                if (string.IsNullOrWhiteSpace(order))
                {
                    order = type;
                }
                else
                {
                    order += $", {type}";
                }
            }

            _settingsViewModel.DossiersOrder = order;
        }

        /// <summary>
        /// F1 opens the help file through a relative path, which is resolved against the process's
        /// current directory.
        /// </summary>
        private void AdonisWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                System.Windows.Forms.Help.ShowHelp(null, "Help/WM Smartmail.chm");
            }
        }

        /// <summary>
        /// Routes closing by the title bar through CloseView as well, so the ViewManager reference
        /// is cleared on that path too.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            CloseView();
        }

        /// <summary>
        /// After confirmation, the user, saved credentials, licence flags and access rights are
        /// captured and all settings are reset and saved. The captured values and the default
        /// dossier order are then written back and saved again. Monitored stores are reset, re-read
        /// and saved, and the view model reloads. Any exception is logged and shown as an error.
        /// </summary>
        private void ResetSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialogResult = System.Windows.Forms.MessageBox.Show("Beim Zurücksetzen der Einstellungen werden alle gespeicherten Änderungen mit den Standardeinstellungen überschrieben. Möchten Sie fortfahren?", "WM Smartmail", System.Windows.Forms.MessageBoxButtons.YesNo);
                if (dialogResult == System.Windows.Forms.DialogResult.No)
                {
                    return;
                }

                var defaultOrder = SettingsService.GetDefaultDossierOrder();
                var currentUser = Settings.Default.CurrentUser;
                var savedUser = Settings.Default.SavedUser;
                var savedPassword = Settings.Default.SavedPassword;
                var winmacsLicense = Settings.Default.WinMacsLicense;
                var insomacsLicense = Settings.Default.InsoMacsLicense;
                var scanmacsLicense = Settings.Default.ScanMacsLicense;
                var canAccessLawyerDossiers = Settings.Default.CanAccessLawyerDossiers;
                var canAccessNotaryDossiers = Settings.Default.CanAccessNotaryDossiers;
                var canAccessInsolvencyDossiers = Settings.Default.CanAccessInsolvencyDossiers;

                // Between this Save and the next one, only the defaults are stored; the captured
                // values exist only in local variables.
                Settings.Default.Reset();
                Settings.Default.Save();

                Settings.Default.DossiersOrder = defaultOrder;
                Settings.Default.CurrentUser = currentUser;
                Settings.Default.SavedUser = savedUser;
                Settings.Default.SavedPassword = savedPassword;
                Settings.Default.WinMacsLicense = winmacsLicense;
                Settings.Default.InsoMacsLicense = insomacsLicense;
                Settings.Default.ScanMacsLicense = scanmacsLicense;
                Settings.Default.CanAccessLawyerDossiers = canAccessLawyerDossiers;
                Settings.Default.CanAccessNotaryDossiers = canAccessNotaryDossiers;
                Settings.Default.CanAccessInsolvencyDossiers = canAccessInsolvencyDossiers;
                Settings.Default.Save();

                // Stores are reset first, then read back and saved, so the stored monitor settings
                // match the reset state.
                OutlookStoreService.ResetMonitoredStores();
                var outlookStores = OutlookStoreService.GetOutlookStores();
                SettingsService.SaveMonitoredStoresSettings(outlookStores);

                _settingsViewModel.RefreshSettings();

                notificationArea.ShowNotification("Die Einstellungen wurden erfolgreich auf den Standard zurückgesetzt.", NotificationType.Success);
            }
            catch (Exception ex)
            {
                DI.Resolve<ILogger>().Error(ex, "Error resetting settings to default.");
                var message = $"Bei Zurücksetzen der Einstellungen auf den Standard ist ein Fehler aufgetreten: {ex.Message}";
                notificationArea.ShowNotification(message, NotificationType.Error);
            }
        }

        /// <summary>
        /// Closes the window and clears ViewManager.SettingsView, so that reference no longer
        /// points to this closed window.
        /// </summary>
        private void CloseView()
        {
            this.Close();
            ViewManager.SettingsView = null;
        }
    }
}
