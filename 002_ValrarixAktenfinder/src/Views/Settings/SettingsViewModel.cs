/*
 * Holds the values the settings view binds to. It reads most of them from
 * Properties.Settings.Default, the file-convert quality from SettingsService, the Outlook stores
 * from OutlookStoreService and the backend address from BackendConfigService. The two refresh
 * methods can be called again at any time to reload. Only some properties raise their own change
 * event; the rest reach the view through the single all-properties notification at the end of
 * RefreshSettings.
 */
using Valrarix.Aktenfinder.Api;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.Outlook;
using Valrarix.Aktenfinder.Util;
using Valrarix.Aktenfinder.Views.Login;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Valrarix.Aktenfinder.Views.Settings;

/// <summary>
/// The values the settings view shows and edits. They are read from the stored settings and the
/// backend config, and written back only by SettingsView when it saves.
/// </summary>
public class SettingsViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Taken from the login view model once, when the object is created; RefreshSettings does not
    /// read it again, so a login change has to be set through IsLoggedIn.
    /// </summary>
    private bool _isLoggedIn = LoginViewModel.Instance.IsLoggedIn;
    private Visibility _mailboxSettingsVisibility;
    private string _currentUser;
    private string _backendAddress;
    private string _backendPort;
    private bool _isHttps;
    private string _winmacsExePath;
    private string _insomacsExePath;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// No handler can be attached yet while the constructor runs, so the notifications raised by
    /// both refreshes go nowhere; the view reads the values when it binds.
    /// </summary>
    public SettingsViewModel()
    {
        RefreshSettings();
        RefreshBackendConfig();
    }

    public bool IsLoggedIn
    {
        get { return _isLoggedIn; }
        // Setting this does not recompute MailboxSettingsVisibility; call
        // SetMailboxSettingsVisibilityValue afterwards for the mailbox options to follow the login
        // state.
        set
        {
            _isLoggedIn = value;
            NotifyPropertyChanged(nameof(IsLoggedIn));
        }
    }

    /// <summary>
    /// The mailbox options belong to WM Doku and show only for a logged-in user with its licence.
    /// </summary>
    public Visibility MailboxSettingsVisibility
    {
        get { return _mailboxSettingsVisibility; }
        set
        {
            _mailboxSettingsVisibility = value;
            NotifyPropertyChanged(nameof(MailboxSettingsVisibility));
        }
    }

    public string CurrentUser
    {
        get { return _currentUser; }
        set
        {
            _currentUser = value;
            NotifyPropertyChanged(nameof(CurrentUser));
        }
    }

    public string BackendAddress
    {
        get { return _backendAddress; }
        set
        {
            _backendAddress = value;
            NotifyPropertyChanged(nameof(BackendAddress));
        }
    }

    public string BackendPort
    {
        get { return _backendPort; }
        set
        {
            _backendPort = value;
            NotifyPropertyChanged(nameof(BackendPort));
        }
    }

    public bool IsHttps
    {
        get { return _isHttps; }
        set
        {
            _isHttps = value;
            NotifyPropertyChanged(nameof(IsHttps));
        }
    }

    public string WinmacsExePath
    {
        get { return _winmacsExePath; }
        set
        {
            _winmacsExePath = value;
            NotifyPropertyChanged(nameof(WinmacsExePath));
        }
    }

    public string InsomacsExePath
    {
        get { return _insomacsExePath; }
        set
        {
            _insomacsExePath = value;
            NotifyPropertyChanged(nameof(InsomacsExePath));
        }
    }

    /// <summary>
    /// These auto-properties raise no event of their own; the view sees new values only after
    /// RefreshSettings sends its empty-name notification.
    /// </summary>
    public int Theme { get; set; }
    public bool SearchSubject { get; set; }
    public bool SearchBody { get; set; }
    public bool SearchExRefNrs { get; set; }
    public bool SearchActiveDossiersOnly { get; set; }
    public ObservableCollection<DossierTypeModel> DossierTypes { get; set; }
    public string DossiersOrder { get; set; }
    public int OpenInApp { get; set; }
    public int TransferApp { get; set; }
    public int FileConvertQuality { get; set; }
    public bool SelectEmbedded { get; set; }
    public bool AutoselectDossierClerkMailbox { get; set; }
    public bool AutoselectOwnMailbox { get; set; }

    /// <summary>
    /// Copies of the cached stores, so a change that is not saved does not alter what the mail
    /// monitoring reads.
    /// </summary>
    public List<OutlookStore> OutlookStores { get; set; }

    public void SetMailboxSettingsVisibilityValue()
    {
        // Both conditions are needed. For example, a logged-in user whose ScanMacsLicense setting
        // is false gets Collapsed.
        MailboxSettingsVisibility = IsLoggedIn && Properties.Settings.Default.ScanMacsLicense ? Visibility.Visible : Visibility.Collapsed;
    }

    public void RefreshBackendConfig()
    {
        // A missing config leaves the address and port null and turns HTTPS off, instead of
        // keeping the previous values.
        var backendConfig = new BackendConfigService().GetUserSpecificBackendConfig();
        BackendAddress = backendConfig?.Address;
        // The port is turned into text for the text box, for example 8080 becomes "8080".
        BackendPort = backendConfig?.Port.ToString();
        IsHttps = backendConfig?.Encrypted ?? false;
    }

    /// <summary>
    /// Reads every setting again and tells the view that all values changed.
    /// </summary>
    public void RefreshSettings()
    {
        var settings = Properties.Settings.Default;
        // The backing field is written directly, so no separate CurrentUser event fires; the
        // empty-name notification at the end covers it. The same holds for the two exe paths.
        _currentUser = settings.CurrentUser;
        Theme = settings.Theme;
        SearchSubject = settings.SearchSubject;
        SearchBody = settings.SearchBody;
        SearchExRefNrs = settings.SearchExternalRefNrs;
        SearchActiveDossiersOnly = settings.SearchActiveDossiersOnly;
        DossiersOrder = settings.DossiersOrder;
        // The comma list becomes one entry per non-blank type, trimmed. For example, " A, ,B"
        // gives A and B, and a null order gives an empty collection. A new collection replaces the
        // old one on every refresh.
        DossierTypes = new ObservableCollection<DossierTypeModel>((DossiersOrder ?? string.Empty)
            .Split(',')
            .Select(type => type.Trim())
            .Where(type => type.Length > 0)
            .Select(type => new DossierTypeModel { Type = type }));
        OpenInApp = settings.OpenInApp;
        TransferApp = settings.TransferApp;
        FileConvertQuality = SettingsService.GetFileConvert().Quality;
        _winmacsExePath = settings.WinMacsExePath;
        _insomacsExePath = settings.InsoMacsExePath;
        SelectEmbedded = settings.SelectEmbedded;
        AutoselectDossierClerkMailbox = settings.AutoselectDossierClerkMailbox;
        AutoselectOwnMailbox = settings.AutoselectOwnMailbox;
        // Each store is copied field by field, so editing MonitorSetting here leaves the cached
        // store as it was until the view saves.
        OutlookStores = OutlookStoreService.GetOutlookStores()
            .Select(store => new OutlookStore
            {
                StoreId = store.StoreId,
                DisplayName = store.DisplayName,
                CurrentUserExAddress = store.CurrentUserExAddress,
                CurrentUserSmtpAddress = store.CurrentUserSmtpAddress,
                MonitorSetting = store.MonitorSetting
            })
            .ToList();
        // Runs after the settings are read, so the licence flag it checks is the stored one,
        // combined with the current IsLoggedIn.
        SetMailboxSettingsVisibilityValue();

        // An empty property name tells WPF bindings that every property of the object changed.
        NotifyPropertyChanged(string.Empty);
    }

    private void NotifyPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
