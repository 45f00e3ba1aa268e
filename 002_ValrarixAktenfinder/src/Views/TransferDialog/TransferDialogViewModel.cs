/*
 * Holds the bindable state of a mail transfer dialog: the transferred mails, the selected mail and
 * its attachment preview, dossier proposals and the dossier selection, document categories,
 * register nodes, mailboxes and the flags that steer the import. Each settable property with a
 * backing field raises PropertyChanged through NotifyPropertyChanged, so bound views refresh after
 * every assignment. Replacing a collection property notifies for the property itself.
 * AddDossierToSelection and RemoveDossierFromSelection change the existing selection collection in
 * place and set the Dossier.IsSelected flag as they go. Values from Settings.Default are read
 * either once at construction (user, view size) or on every access (license flag).
 */
using Valrarix.DataTransfer.Models;
using Valrarix.Aktenfinder.Mail;
using Valrarix.Aktenfinder.Models;
using Valrarix.Aktenfinder.Properties;
using Valrarix.Aktenfinder.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

namespace Valrarix.Aktenfinder.Views.TransferDialog;

using Settings = Valrarix.Aktenfinder.Properties.Settings;

public class TransferDialogViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Evaluates to 1 when the license setting is on and 0 otherwise, reading the setting on each
    /// access; nothing in this class raises a change notification for it.
    /// </summary>
    public int FachanwendungRowNumber => HasScanMacsLicense ? 1 : 0;
    private string _currentUser = Settings.Default.CurrentUser;
    private string _title;
    /// <summary>
    /// Rebuilt on every read from a fixed product name, the executing assembly's version and
    /// CurrentUser; the CurrentUser setter notifies only under the name CurrentUser, not Title.
    /// </summary>
    public string Title => $"{"WM Smartmail"} v{Assembly.GetExecutingAssembly().GetName().Version} - {CurrentUser}";
    /// <summary>
    /// Both cache lists are plain auto-properties: assigning or filling them raises no change
    /// notification.
    /// </summary>
    public List<DossierProposalCache> DossierProposalsCache { get; set; } =  new();
    public List<MailSearchResultCache> SearchResultCache { get; set; } = new();

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Get-only, so the size is taken from the settings once, when the view model is constructed,
    /// and is not re-read afterwards.
    /// </summary>
    public double ViewHeight { get; } = Settings.Default.TransferDialogViewHeight;

    public double ViewWidth { get; } = Settings.Default.TransferDialogViewWidth;

    private bool _selectedItemIsMail = true;

    /// <summary>
    /// Starts as an empty collection so bindings see a list before any assignment; the setter
    /// accepts whatever is passed, including null.
    /// </summary>
    private ObservableCollection<Models.Email> _transferredMails = new ObservableCollection<Models.Email>();

    public ObservableCollection<Models.Email> TransferredMails
    {
        get { return _transferredMails; }
        set
        {
            _transferredMails = value;
            NotifyPropertyChanged(nameof(TransferredMails));
        }
    }

    private Models.Email _selectedMail;
    private Models.EmailAttachment _selectedAttachment;
    private string _selectedAttachmentPath = string.Empty;
    private byte[] _selectedAttachmentImage;
    private BitmapSource _selectedAttachmentIcon;
    private bool _selectedAttachmentIsImage;
    private Dossier _selectedDossier;
    private List<DossierProposal> _dossierProposals;
    private string _dossiersHeader;
    /// <summary>
    /// Dossiers in this collection are told apart by GetUniqueId rather than by reference, as the
    /// add and remove methods below show.
    /// </summary>
    private ObservableCollection<Dossier> _selectedDossiers = new ObservableCollection<Dossier>();
    /// <summary>
    /// Default header text, shown until RegisterNodesHeader is assigned.
    /// </summary>
    private string _registerNodesHeader = "--- ohne Zuordnung ---";
    private bool _isDossierSelectedForImport;
    private bool _isDossierSelectedInDossierSelectionSectionOrTreeView;
    private bool _transferToScanMacs;
    private bool _importWithoutDossier;

    public ObservableCollection<Dossier> SelectedDossiers
    {
        get { return _selectedDossiers; }
        set
        {
            _selectedDossiers = value;
            NotifyPropertyChanged(nameof(SelectedDossiers));
        }
    }

    /// <summary>
    /// Adds only when no stored dossier has the same unique id, so a second instance for an already
    /// selected dossier is ignored and its IsSelected flag is left unchanged. The collection's own
    /// change event fires on Add; the extra PropertyChanged also updates bindings that watch the
    /// property itself.
    /// </summary>
    public void AddDossierToSelection(Dossier dossier)
    {
        if (!_selectedDossiers.Select(x => x.GetUniqueId()).Contains(dossier.GetUniqueId()))
        {
            dossier.IsSelected = true;

            _selectedDossiers.Add(dossier);

            NotifyPropertyChanged(nameof(SelectedDossiers));
        }
    }

    /// <summary>
    /// Looks up the stored entry by unique id and removes that entry, which may be a different
    /// instance from the argument. IsSelected is cleared only on the argument, so a stored instance
    /// that is not the same object keeps its flag. An id that is not in the selection changes
    /// nothing.
    /// </summary>
    public void RemoveDossierFromSelection(Dossier dossier)
    {
        if (_selectedDossiers.Select(x => x.GetUniqueId()).Contains(dossier.GetUniqueId()))
        {
            dossier.IsSelected = false;

            _selectedDossiers.Remove(_selectedDossiers.First(x => x.GetUniqueId() == dossier.GetUniqueId()));

            NotifyPropertyChanged(nameof(SelectedDossiers));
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

    private bool _dateEnabled;

    public bool DateEnabled
    {
        get { return _dateEnabled; }
        set
        {
            _dateEnabled = value;
            NotifyPropertyChanged(nameof(DateEnabled));
        }
    }


    private bool _isImporting;

    public bool IsImporting
    {
        get { return _isImporting; }
        set
        {
            _isImporting = value;
            NotifyPropertyChanged(nameof(IsImporting));
        }
    }

    /// <summary>
    /// Starts as true, so the view assumes a mail, not an attachment, is selected until told
    /// otherwise.
    /// </summary>
    public bool SelectedItemIsMail
    {
        get { return _selectedItemIsMail; }
        set
        {
            _selectedItemIsMail = value;
            NotifyPropertyChanged(nameof(SelectedItemIsMail));
        }
    }

    /// <summary>
    /// Setting the mail also rebuilds the Recipients text through MailService and notifies for it,
    /// because Recipients is an auto-property that raises nothing itself. A null mail sets
    /// Recipients to null instead of calling the service.
    /// </summary>
    public Models.Email SelectedMail
    {
        get { return _selectedMail; }
        set
        {
            _selectedMail = value;
            NotifyPropertyChanged(nameof(SelectedMail));
            Recipients = _selectedMail == null ? null : MailService.RecipientsListToString(_selectedMail.Recipients);
            NotifyPropertyChanged(nameof(Recipients));
        }
    }

    public Models.EmailAttachment SelectedAttachment
    {
        get { return _selectedAttachment; }
        set
        {
            _selectedAttachment = value;
            NotifyPropertyChanged(nameof(SelectedAttachment));
        }
    }

    public string SelectedAttachmentPath
    {
        get { return _selectedAttachmentPath; }
        set {
            _selectedAttachmentPath = value;
            NotifyPropertyChanged(nameof(SelectedAttachmentPath));
        }
    }

    public byte[] SelectedAttachmentImage
    {
        get { return _selectedAttachmentImage; }
        set
        {
            _selectedAttachmentImage = value;
            NotifyPropertyChanged(nameof(SelectedAttachmentImage));
        }
    }

    public BitmapSource SelectedAttachmentIcon
    {
        get { return _selectedAttachmentIcon; }
        set
        {
            _selectedAttachmentIcon = value;
            NotifyPropertyChanged(nameof(SelectedAttachmentIcon));
        }
    }

    public bool SelectedAttachmentIsImage
    {
        get { return _selectedAttachmentIsImage; }
        set
        {
            _selectedAttachmentIsImage = value;
            NotifyPropertyChanged(nameof(SelectedAttachmentIsImage));
        }
    }

    public Dossier SelectedDossier
    {
        get { return _selectedDossier; }
        set
        {
            _selectedDossier = value;
            NotifyPropertyChanged(nameof(SelectedDossier));
        }
    }

    public List<DossierProposal> DossierProposals
    {
        get { return _dossierProposals; }
        set
        {
            _dossierProposals = value;
            NotifyPropertyChanged(nameof(DossierProposals));
        }
    }

    public string DossiersHeader
    {
        get { return _dossiersHeader; }
        set
        {
            _dossiersHeader = value;
            NotifyPropertyChanged(nameof(DossiersHeader));
        }
    }

    public bool ImportWithoutDossier
    {
        get { return _importWithoutDossier; }
        set
        {
            _importWithoutDossier = value;
            NotifyPropertyChanged(nameof(ImportWithoutDossier));
        }
    }

    /// <summary>
    /// Notifies on every assignment, even when the value is unchanged, like the other setters in
    /// this class.
    /// </summary>
    public bool IsDossierSelectedForImport
    {
        get { return _isDossierSelectedForImport; }
        set
        {
            _isDossierSelectedForImport = value;
            NotifyPropertyChanged(nameof(IsDossierSelectedForImport));
        }
    }

    public bool IsDossierSelectedInDossierSelectionSectionOrTreeView
    {
        get => _isDossierSelectedInDossierSelectionSectionOrTreeView;
        set
        {
            _isDossierSelectedInDossierSelectionSectionOrTreeView = value;
            NotifyPropertyChanged(nameof(IsDossierSelectedInDossierSelectionSectionOrTreeView));
        }
    }

    /// <summary>
    /// Reads the license setting live, so a change made to the setting at runtime shows up on the
    /// next read, but no notification is raised for it.
    /// </summary>
    public bool HasScanMacsLicense => Settings.Default.ScanMacsLicense;

    public bool TransferToScanMacs
    {
        get { return _transferToScanMacs; }
        set
        {
            _transferToScanMacs = value;
            NotifyPropertyChanged(nameof(TransferToScanMacs));
        }
    }

    private ObservableCollection<DocumentCategory> _documentCategories;

    public ObservableCollection<DocumentCategory> DocumentCategories
    {
        get { return _documentCategories; }
        set
        {
            _documentCategories = value;
            NotifyPropertyChanged(nameof(DocumentCategories));
        }
    }

    private ObservableCollection<RegisterNode> _registerNodes;

    public ObservableCollection<RegisterNode> RegisterNodes
    {
        get { return _registerNodes; }
        set
        {
            _registerNodes = value;

            NotifyPropertyChanged(nameof(RegisterNodes));
        }
    }

    public string RegisterNodesHeader
    {
        get { return _registerNodesHeader; }
        set
        {
            _registerNodesHeader = value;
            NotifyPropertyChanged(nameof(RegisterNodesHeader));
        }
    }

    private DocumentCategory _selectedDocumentCategory;

    public DocumentCategory SelectedDocumentCategory
    {
        get { return _selectedDocumentCategory; }
        set
        {
            _selectedDocumentCategory = value;
            NotifyPropertyChanged(nameof(SelectedDocumentCategory));
        }
    }

    /// <summary>
    /// Starts as an empty collection, so binding to Mailboxes never meets null before the first
    /// assignment.
    /// </summary>
    private ObservableCollection<Mailbox> _mailboxes = new();

    public ObservableCollection<Mailbox> Mailboxes
    {
        get { return _mailboxes; }
        set
        {
            _mailboxes = value;
            NotifyPropertyChanged(nameof(Mailboxes));
        }
    }

    /// <summary>
    /// Placeholder header text, shown until MailboxesHeader is assigned.
    /// </summary>
    private string _mailboxesHeader = "kein Posteingang";

    public string MailboxesHeader
    {
        get { return _mailboxesHeader; }
        set
        {
            _mailboxesHeader = value;
            NotifyPropertyChanged(nameof(MailboxesHeader));
        }
    }

    /// <summary>
    /// Search is allowed from the start and stays allowed until this flag is set to false.
    /// </summary>
    private bool _isSearchAllowed = true;

    public bool IsSearchAllowed
    {
        get { return _isSearchAllowed; }
        set
        {
            _isSearchAllowed = value;
            NotifyPropertyChanged(nameof(IsSearchAllowed));
        }
    }

    private List<string> _notaryPrefixes;

    public List<string> NotaryPrefixes
    {
        get => _notaryPrefixes;
        set
        {
            _notaryPrefixes = value;
            NotifyPropertyChanged(nameof(NotaryPrefixes));
        }
    }

    /// <summary>
    /// Writing this property directly raises no notification; the view only learns of a new value
    /// through the SelectedMail setter, which notifies under this name.
    /// </summary>
    public string Recipients { get; set; }

    /// <summary>
    /// Uses the null-conditional call, so raising a change with no subscribers does nothing instead
    /// of throwing; every setter passes its name with nameof, which keeps the names matching after
    /// a rename.
    /// </summary>
    private void NotifyPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
