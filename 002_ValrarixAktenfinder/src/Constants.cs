/*
 * Collects the add-in's German user-facing texts and a few technical keys in one place:
 * notification and dialog messages grouped by the view or service that shows them, notification
 * color names and symbols, dossier type names, and a mail-header pattern with MAPI property URIs
 * for reading message data. Many messages are composite format strings whose numbered placeholders
 * the caller must fill; the rest are shown as they are. Every member is a compile-time constant
 * except the dossier type list.
 */
using System.Collections.Generic;

namespace Valrarix.Aktenfinder
{
	/// <summary>
	/// Because these are const, their values are copied into each place that uses them when that
	/// code is compiled.
	/// </summary>
	internal static class Constants
	{
		/// <summary>
		/// Several messages below spell the same label out literally instead of referencing this
		/// constant, so renaming it means editing those texts too.
		/// </summary>
		public const string Labels_Addin = "WM Smartmail";

		public const string Notification_ServiceUnavailable = "Es konnte keine Verbindung zum Remoteserver hergestellt werden. Stellen Sie sicher, dass Valrarix Application Server am Laufen ist.";

		/// <summary>
		/// Kept as color-name strings, one fill and one border per level (success, notice, error),
		/// so they only work where a WPF color name is accepted, such as through BrushConverter,
		/// which throws on an unknown name.
		/// </summary>
		public const string Notification_Color_Success = "MediumSpringGreen";
		public const string Notification_Color_Notice = "Gold";
		public const string Notification_Color_Error = "LightCoral";
		public const string Notification_Border_Color_Success = "Green";
		public const string Notification_Border_Color_Notice = "Orange";
		public const string Notification_Border_Color_Error = "Crimson";

		public const string NotSignedIn = "nicht angemeldet";

		/// <summary>
		/// Consts are compile-time values, so this list can use the three constants declared below
		/// it; it holds lawyer, notary and insolvency dossiers, in that order.
		/// </summary>
		public static readonly List<string> DossierTypesList = new List<string>() { LawyerDossiers, NotaryDossiers, InsolvencyDossiers };
		public const string LawyerDossiers = "Anwaltsakten";
		public const string NotaryDossiers = "Notarakten";
		public const string InsolvencyDossiers = "Insolvenzakten";
		public const string TransferDialogView_NoMailbox = "kein Posteingang";
		/// <summary>
		/// The dashes and spaces are part of the value, so any code that compares a selection
		/// against this entry has to match the exact text.
		/// </summary>
		public const string TransferDialogView_NoSelection = "--- ohne Zuordnung ---";
		public const string TransferDialogView_Labels_Proposals = "Vorschläge:";
		public const string TransferDialogView_Labels_SearchResults = "Suchergebnisse:";
		public const string TransferDialogView_ExceptionFileConvert_FileSizeTooBig = "Die zugelassene maximale Dateigröße wurde überschritten.";
		public const string TransferDialogView_ExceptionFileConvert_TotalSizeTooBig = "Die zugelassene Gesamtgröße aller Dateien wurde überschritten.";
		/// <summary>
		/// {0} receives the error detail. Every text here with numbered placeholders is meant for
		/// string.Format, which throws FormatException when fewer arguments are passed than the
		/// highest index needs.
		/// </summary>
		public const string TransferDialogView_Notification_ApiCallError = "Beim Zugriff auf Valrarix Application Server ist ein Fehler aufgetreten: {0}";
		/// <summary>
		/// The message promises a three-character minimum, so any change to the allowed query
		/// length must be mirrored in this text.
		/// </summary>
		public const string TransferDialogView_Notification_SearchQueryTooShort = "Eine Suchanfrage muss mindestens drei Zeichen lang sein.";
		public const string TransferDialogView_Notification_NoResultsForMail = "Es wurden keine Aktenvorschläge für die ausgewählte E-Mail gefunden.";
		public const string TransferDialogView_Notification_NoResultsForQuery = "Es wurden keine Aktenvorschläge für die gesuchten Parameter gefunden.";
		public const string TransferDialogView_Notification_NoMailsSelectedForImport = "Bitte wählen Sie mindestens eine E-Mail aus, um den Import vorzunehmen.";
		public const string TransferDialogView_Notification_PasswordProtectionEvaluationNotFinished = "Bitte warten Sie, bis die Überprüfung der Anhänge auf Passwortschutz abgeschlossen ist.";
		/// <summary>
		/// The escaped quotes print as plain double quotes around the option name, which also
		/// appears in EditAttachmentDialogView_Notification_DoNotUnlockInfo; keep both spellings in
		/// step.
		/// </summary>
		public const string TransferDialogView_Notification_NotAllSelectedAttachmentsUnlocked = "Bitte entsperren Sie alle passwort-geschützten Anhänge oder wählen Sie die Option \"Passwortschutz bei Import behalten\", um den Import vorzunehmen.";
		public const string TransferDialogView_Notification_NoDossierSelectedForImportToFachanwendung = "Bitte wählen Sie für die Übergabe an die Fachanwendung eine Akte aus.";
		public const string TransferDialogView_Notification_MailboxesError = "Beim Ermitteln der Postfächer ist ein Fehler aufgetreten: {0}";
		public const string TransferDialogView_Notification_NotaryPrefixesError = "Beim Ermitteln der Notariatsnummern ist ein Fehler aufgetreten: {0}";
		public const string TransferDialogView_Notification_ExtractRefNrError = "Bei der Extraktion von Aktenzeichen aus der Mail ist ein unerwarteter Fehler aufgetreten.";
		/// <summary>
		/// Worded as a question, so it suits a yes/no prompt rather than a one-way notification.
		/// </summary>
		public const string TransferDialogView_Message_OpenDossierInApp = "Möchten Sie die Akte(n) in der Fachanwendung öffnen?";
		public const string TransferDialogView_Notification_FailedToOpenDossierInApp = "Beim Öffnen der Akten in den Fachanwendungen ist ein unerwarteter Fehler aufgetreten.";
		public const string TransferDialogView_Message_CannotTransferWhileImporting = "Während eines Importvorgangs können keine E-Mails an den WM Smartmail übergeben werden. Bitte warten Sie, bis der Import abgeschlossen ist.";
		public const string TransferDialogView_Message_CannotTransferWhileUpdating = "Während eines Updatevorgangs der importierten E-Mails können keine weiteren E-Mails an den WM Smartmail übergeben werden. Bitte warten Sie, bis die Aktualisierung abgeschlossen ist.";
		public const string TransferDialogView_Message_FailedTransfer = "Während der Übergabe der E-Mail(s) an WM Smartmail ist ein unbekannter Fehler aufgetreten.";
		public const string TransferDialogView_Message_LoginExpired = "Ihre Sitzung ist abgelaufen. Bitte loggen Sie sich erneut ein.";
		public const string TransferDialogView_Message_CloseDuringInit = "Während der Initialisierung kann WM Smartmail nicht geschlossen werden.";
		public const string TransferDialogView_Message_CloseDuringImport = "Während eines Importvorgangs kann WM Smartmail nicht geschlossen werden.";
		/// <summary>
		/// The success and already-imported icons are the same check mark, so the glyph alone
		/// cannot tell those two states apart.
		/// </summary>
		public const string TransferDialogView_Success_Icon = "✔";
		/// <summary>
		/// A non-ASCII glyph, so it only renders where the chosen font contains it.
		/// </summary>
		public const string TransferDialogView_Error_Icon = "🞭";
		public const string TransferDialogView_MailAlreadyImported_Icon = "✔";
		public const string TranferDialogView_Notification_FailedToFetchImportHistory = "Beim Laden der Importhistorie der E-Mails ist ein Fehler aufgetreten: {0}";
		public const string TransferDialogView_Notification_FailedToInitializeReferenceNumberSeparatorCache = "Beim Initialisieren des Registernummer-Trennzeichen Caches ist ein Fehler aufgetreten: {0}";
		/// <summary>
		/// These status texts take no arguments; the trailing ellipsis marks work still in
		/// progress.
		/// </summary>
		public const string TransferDialogView_Message_FetchImportHistory = "Lade Importhistorie für E-Mails...";
		public const string TransferDialogView_Message_CheckForPasswordProtection = "Überprüfe E-Mail-Anhänge auf Passwortschutz...";
		public const string TransferDialogView_Message_FailedToCheckForPasswordProtection = "Beim überprüfen der E-Mail-Anhänge auf Passwortschutz ist ein Fehler aufgetreten: {0}";
		public const string TransferDialogView_ProgressBarDossiers_Loading = "Suche Akten...";
		public const string TransferDialogView_ProgressBarMain_ConvertingFiles = "Konvertiere E-Mail-Dateien für Import...";

		#region LoginView
		public const string LoginView_Notification_NoUser = "Es wurde kein Benutzer angegeben.";
		/// <summary>
		/// {0} follows the sentence after a space; for example, passing "Timeout" yields the
		/// sentence followed by " Timeout", and an empty argument leaves only a trailing space.
		/// </summary>
		public const string LoginView_Notification_LoginFailed = "Beim Loginvorgang ist ein Fehler aufgetreten. {0}";
		#endregion LoginView

		#region SettingsView
		public const string SettingsView_Notification_FailedToRestoreDefaultBackendConfig = "Beim Wiederherstellen der Standard Backend Konfiguration ist ein Fehler aufgetreten.";
		public const string SettingsView_Notification_FailedToSaveBackendConfig = "Beim Speichern der Backend Konfiguration ist ein Fehler aufgetreten.";
		public const string SettingsView_Notification_OpenInAppSettingsInvalid = "Wenn die Einstellung 'Akte in Fachanwendung öffnen' aktiviert ist, muss der Pfad zur exe-Datei der Fachanwendung angegeben werden.";
		public const string SettingsView_Notification_BackendAddressEmpty = "Die angegebene Adresse für Valrarix Application Server darf nicht leer sein.";
		public const string SettingsView_Notification_BackendPortEmpty = "Der angegebene Port für Valrarix Application Server darf nicht leer sein.";
		public const string SettingsView_Notification_BackendPortInvalid = "Der angegebene Port für Valrarix Application Server ist ungültig.";
		public const string SettingsView_Notification_SuccessfullyResetBackendConfig = "Die Standard Backendkonfiguration wurde erfolgreich wiederhergestellt.";
		public const string SettingsView_ProgressBar_SaveSettings = "Speichern...";
		/// <summary>
		/// {0} sits inside parentheses, so the value the caller passes should read naturally there.
		/// </summary>
		public const string SettingsView_Notification_FailedStores = "Nicht alle E-Mail-Postfächer ({0}) konnten richtig ermittelt werden.";
		public const string SettingsView_Notification_ThemeChangeRequiresOutlookRestart = "Bei Theme-Änderungen ist ein Neustart von Outlook erforderlich, damit diese angewendet werden.";
		public const string SettingsView_Notification_DoNotSearchSubjectAndBodyWarning = "Wenn weder die Option 'E-Mail-Betreff durchsuchen' noch 'E-Mail-Inhalt durchsuchen' aktiviert sind, werden Aktentreffer nur über E-Mail-Adressen gefunden.";
		public const string SettingsView_Notification_SearchAllDossiersWarning = "Die Suche nach allen Akten ist möglicherweise langsamer als die Suche nach nur aktiven Akten.";
		public const string SettingsView_Notification_DownloadingLogsFailed = "Beim Speichern der Log-Dateien ist ein Fehler aufgetreten. {0}";
		/// <summary>
		/// Another question-style text, meant for a confirmation prompt before the reset happens.
		/// </summary>
		public const string SettingsView_Notification_ResetToDefaultWarning = "Beim Zurücksetzen der Einstellungen werden alle gespeicherten Änderungen mit den Standardeinstellungen überschrieben. Möchten Sie fortfahren?";
		public const string SettingsView_Notification_ResetToDefaultFailed = "Bei Zurücksetzen der Einstellungen auf den Standard ist ein Fehler aufgetreten: {0}";
		public const string SettingsView_Notification_ResetToDefaultSuccess = "Die Einstellungen wurden erfolgreich auf den Standard zurückgesetzt.";
		#endregion SettingsView

		#region Ribbon
		public const string Ribbon_Message_NoMailSelectedForImport = "Es wurde keine E-Mail zum Importieren in eine Akte ausgewählt.";
		/// <summary>
		/// Phrased as a question, so the caller can continue or cancel the import based on the
		/// answer.
		/// </summary>
		public const string Ribbon_Message_ManyMailsPerformanceWarning = "Das Importieren einer großen Anzahl von E-Mails kann zu Verzögerungen führen. Trotzdem fortfahren?";
		#endregion Ribbon

		#region Mail Header
		/// <summary>
		/// Matches one header line, with key, separator, value and CRLF terminator as named groups.
		/// For "Subject: Hi\r\n" the key is "Subject", the separator ": " and the value "Hi". A
		/// CRLF followed by a space or tab is folding, so "X-A: a\r\n b\r\n" gives the value "a\r\n
		/// b". The key group allows only letters, digits and hyphens, and ^ anchors at the start of
		/// input unless the caller adds the Multiline option.
		/// </summary>
		public const string HeaderRegex = "^(?<header_key>[-A-Za-z0-9]+)(?<seperator>:[ \\t]*)(?<header_value>([^\r\n]|\r\n[ \t]+)*)(?<terminator>\r\n)";
		/// <summary>
		/// The last eight hex digits of each MAPI proptag URI form a property tag: four digits for
		/// the property id and four for its value type.
		/// </summary>
		public const string TransportMessageHeadersSchema = "http://schemas.microsoft.com/mapi/proptag/0x007D001E";
		public const string InternetMessageIdSchema = "http://schemas.microsoft.com/mapi/proptag/0x1035001F";
		public const string SMTPAddressSenderSchema = "http://schemas.microsoft.com/mapi/proptag/0x5D0A001F";
		public const string SMTPAddressRecipientSchema = "http://schemas.microsoft.com/mapi/proptag/0x39FE001F";
		/// <summary>
		/// Because these key names contain spaces, HeaderRegex's key group would not match them.
		/// </summary>
		public const string SmartmailIdKeyName = "WM Smartmail ID";
		public const string SmartmailClientIdKeyName = "WM Smartmail Client ID";
		#endregion Mail Header

		#region MailMapperService
		/// <summary>
		/// Fallback and grouping labels for mail mapping: a placeholder subject, an unknown sender
		/// text, and names for the attachment, embedded-file and mail-as-file groups.
		/// </summary>
		public const string MailMapper_NoSubject = "(kein Betreff)";
		public const string MailMapper_NoEmailAddress = "Unbekannt";
		public const string MailMapper_Attachments = "Anhänge";
		public const string MailMapper_EmbeddedAttachments = "Eingebettete Dateien";
		public const string MailMapper_MailAsFile = "E-Mail als Datei";
		/// <summary>
		/// Outlook's address-type code for Exchange addresses, which are not SMTP addresses; the
		/// SMTP address schemas above are the way to read the SMTP form.
		/// </summary>
		public const string MailService_ExchangeMailType = "EX";
		#endregion MailMapperService

		#region UpdateService
		public const string UpdateService_Message_UpdateFailed = "Beim Updatevorgang ist ein Fehler aufgetreten: {0}";
		/// <summary>
		/// This text needs two arguments, {0} before the word "Aktualisierungen" and {1} for the
		/// error detail.
		/// </summary>
		public const string UpdateService_Message_FailedToFetchUpdateInfo = "Beim Suchen nach {0} Aktualisierungen ist ein Fehler aufgetreten: {1}";
		/// <summary>
		/// Needs four arguments in index order {0} to {3}, each used once; passing three makes
		/// string.Format throw.
		/// </summary>
		public const string UpdateService_Message_NewVersionAvailable = "Die aktuelle Version von {0} ({1}) ist nicht mehr kompatibel mit {2} und muss auf Version {3} aktualisiert werden. Möchten Sie das Update jetzt herunterladen?";
		public const string UpdateService_Message_FailedToFetchUpdateFromServer = "Beim Herunterladen des {0} Updates vom Server ist ein Fehler aufgetreten: {1}";
		/// <summary>
		/// A question warning that unsaved work may be lost, so a "no" answer should leave Outlook
		/// running.
		/// </summary>
		public const string UpdateService_Message_CloseOutlookWarning = "Während des Updates muss Outlook geschlossen sein. Soll das Update jetzt installiert und Outlook geschlossen werden? Ungespeicherte Änderungen können möglicherweise verloren gehen.";
		public const string UpdateService_Message_AutoupdaterFailedLaunch = "Beim Starten des Autoupdaters ist ein Fehler aufgetreten: {0}";
		public const string UpdateService_Message_FailedToCloseOutlook = "WM Smartmail konnte Outlook nicht automatisch schließen. Um das Update fortzuführen, muss Outlook manuell geschlossen werden und der Autoupdater (Konsole) fortgeführt werden.";
		#endregion UpdateService

		#region BackendConfigService
		public const string BackendConfigService_Message_FailedToFetchBackendInfo = "Beim Ermitteln der Informationen für das Backend ist ein Fehler aufgetreten: {0}";
		#endregion BackendConfigService

		#region OutlookHelper
		/// <summary>
		/// {0} is followed by a space and a new sentence, so the argument should end with its own
		/// punctuation.
		/// </summary>
		public const string OutlookHelper_Message_StoresFetchFailed = "Beim Ermitteln der Outlook Postfächer ist ein Fehler aufgetreten: {0} Einige Funktionen wie Postfach-Überwachung und Datum-Ermittlung der E-Mails funktionieren möglicherweise nicht korrekt.";
		#endregion OutlookHelper

		#region MailMapper
		/// <summary>
		/// {0} is the number of mails that failed to map.
		/// </summary>
		public const string MailMapper_Message_MappingFailed = "Bei der Verarbeitung der ausgewählten E-Mails ist ein Fehler aufgetreten. Anzahl der nicht korrekt verarbeiteten E-Mails: {0}";
		#endregion MailMapper

		#region RenameTerms
		public const string RenameTermsDialogView_Notification_NoRightsToModify = "Sie besitzen nicht die notwendigen Rechte, um Änderungen an Vorlagen vorzunehmen.";
		#endregion RenameTerms

		#region MailTransfer
		/// <summary>
		/// The text promises a five-second delay, so any change to the actual closing delay must
		/// update this message.
		/// </summary>
		public const string MailTransferDialogView_Notification_AllMailsAlreadyImported = "Alle E-Mails wurden bereits importiert. Das Fenster wird in 5 Sekunden geschlossen...";
		public const string MailTransferDialogView_Notification_MailTransferFailed = "Die E-Mails können aktuell nicht an WM Smartmail übergeben werden. Sie wurden gecached und werden bei der nächsten Gelegenheit übergeben.";
		#endregion MailTransfer

		#region NotificationArea
		/// <summary>
		/// The error symbol is not the ASCII exclamation mark, so searching or comparing for "!"
		/// will not find it.
		/// </summary>
		public const string NotificationArea_Success_Symbol = "✔";
		public const string NotificationArea_Notice_Symbol = "i";
		public const string NotificationArea_Error_Symbol = "ǃ";
		#endregion Notification

		#region EditAttachment
		public const string EditAttachmentDialogView_Notification_InvalidFileName = "Der angegebene Name des Anhangs ist ungültig.";
		public const string EditAttachmentDialogView_Notification_NoPasswordProvided = "Um den Passwortschutz aufzuheben, muss ein Passwort angegeben werden.";
		/// <summary>
		/// Quotes the same option name as
		/// TransferDialogView_Notification_NotAllSelectedAttachmentsUnlocked, so the two texts must
		/// name it identically.
		/// </summary>
		public const string EditAttachmentDialogView_Notification_DoNotUnlockInfo = "Bei Option \"Passwortschutz bei Import behalten\" werden verschlüsselte Anhänge beim Import auch verschlüsselt gespeichert und keine TIF-Dateien erstellt.";
		#endregion EditAttachment
	}
}
