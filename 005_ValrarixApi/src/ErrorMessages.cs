/*
 * Holds the German error texts returned to clients, grouped by operation: login, proposals,
 * searches, import, history, configuration lookups, updates and logs. Most operations get a pair
 * of messages: a base sentence and a ServerNotReady variant that appends the shared not-ready
 * sentence after one space. Because every member is const, the concatenations are done at compile
 * time. The resulting strings are copied into each assembly that uses them, so changing a text
 * requires rebuilding those consumers.
 */
namespace Valrarix.Api
{
    /// <summary>
    /// Static error messages
    /// </summary>
    public static class ErrorMessages
    {
        /// <summary>
        /// This is the shared suffix of every ServerNotReady message. It is private, so callers
        /// only ever see the combined texts.
        /// </summary>
        private const string ServerNotReady = "Der Server war nicht bereit, die Anfrage zu verarbeiten.";
        /// <summary>
        /// This is the prefix of every Login_ constant. It is followed by one space and the
        /// specific reason.
        /// </summary>
        private const string Login_AuthenticationFailed = "Die Authentifizierung ist fehlgeschlagen.";

        /// <summary>
        /// Unlike the other ServerNotReady variants, this one is built on the authentication
        /// failure sentence instead of an operation-specific one.
        /// </summary>
        public const string Login_ServerNotReady = Login_AuthenticationFailed + " " + ServerNotReady;
        public const string Login_Unauthorized_NoLicenseOrRights = Login_AuthenticationFailed + " Keine Lizenz bzw. Rechte.";
        public const string Login_Unauthorized_LicensePoolExceeded = Login_AuthenticationFailed + " Lizenzpool ausgeschöpft.";
        public const string Login_Unauthorized_UserOrPasswordWrong = Login_AuthenticationFailed + " Der Benutzername oder das Passwort ist falsch.";
        public const string Login_UnknownError = Login_AuthenticationFailed + " Ein unbekannter Fehler ist aufgetreten.";

        /// <summary>
        /// From here on, each block has the same shape: an operation-specific sentence followed by
        /// its ServerNotReady variant.
        /// </summary>
        public const string RagUserPassword_InternalServerError = "Bei Laden des RagUser-Passworts ist ein Fehler aufgetreten.";
        public const string RagUserPassword_ServerNotReady = RagUserPassword_InternalServerError + " " + ServerNotReady;

        public const string Propose_InternalServerError = "Bei der automatischen Suche nach aktiven Akten ist ein Fehler aufgetreten.";
        public const string Propose_ServerNotReady = Propose_InternalServerError + " " + ServerNotReady;

        public const string ProposeAll_InternalServerError = "Bei der automatischen Suche nach allen Akten ist ein Fehler aufgetreten.";
        public const string ProposeAll_ServerNotReady = ProposeAll_InternalServerError + " " + ServerNotReady;

        public const string Search_InternalServerError = "Bei der manuellen Suche nach Akten ist ein Fehler aufgetreten.";
        public const string Search_ServerNotReady = Search_InternalServerError + " " + ServerNotReady;

        public const string SearchAll_InternalServerError = "Bei der manuellen Suche nach allen Akten ist ein Fehler aufgetreten.";
        public const string SearchAll_ServerNotReady = SearchAll_InternalServerError + " " + ServerNotReady;

        public const string Assign_InternalServerError = "Beim Importieren der E-Mail ist ein Fehler aufgetreten.";
        public const string Assign_ServerNotReady = Assign_InternalServerError + " " + ServerNotReady;

        public const string ImportHistory_InternalServerError = "Beim Laden der Import-Historie ist ein Fehler aufgetreten.";
        public const string ImportHistory_ServerNotReady = ImportHistory_InternalServerError + " " + ServerNotReady;

        public const string GetLastCheckedMailDate_InternalSeverError = "Beim Laden des LastCheckedMailDate values ist ein Fehler aufgetreten.";
        public const string GetLastCheckedMailDate_ServerNotReady = GetLastCheckedMailDate_InternalSeverError + " " + ServerNotReady;

        public const string UpdateLastCheckedMailDate_InternalServerError = "Beim Updaten des LastCheckedMailDate values ist ein Fehler aufgetreten.";
        public const string UpdateLastCheckedMailDate_ServerNotReady = UpdateLastCheckedMailDate_InternalServerError + " " + ServerNotReady;

        public const string NotaryPrefixes_InternalServerError = "Beim Laden der Notariatsnummern ist ein Fehler aufgetreten.";
        public const string NotaryPrefixes_ServerNotReady = NotaryPrefixes_InternalServerError + " " + ServerNotReady;

        public const string RegisterNumberSeparators_InternalServerError = "Beim Laden der Trennzeichen für Registernummern ist ein Fehler aufgetreten.";
        public const string RegisterNumberSeparators_ServerNotReady = RegisterNumberSeparators_InternalServerError + " " + ServerNotReady;

        /// <summary>
        /// RenameTerms and Mailboxes use an _Error suffix instead of _InternalServerError. They
        /// still follow the same pairing with a ServerNotReady variant.
        /// </summary>
        public const string RenameTerms_Error = "Beim Auslesen bzw. Modifizieren der Vorlagen ist ein Fehler aufgetreten.";
        public const string RenameTerms_ServerNotReady = RenameTerms_Error + " " + ServerNotReady;

        public const string Mailboxes_Error = "Beim Auslesen der WM Doku Postfächer ist ein Fehler aufgetreten.";
        public const string Mailboxes_ServerNotReady = Mailboxes_Error + " " + ServerNotReady;

        /// <summary>
        /// The add-in and autoupdater messages are standalone texts with no ServerNotReady variant.
        /// </summary>
        public const string Addin_GetLatestVersion_Error = "Beim Auslesen der neuesten WM Smartmail Version ist ein Fehler aufgetreten.";
        public const string Addin_Update_Error = "Beim Bereitstellen des WM Smartmail Updates ist ein Fehler aufgetreten.";

        public const string Autoupdater_GetLatestVersion_Error = "Beim Auslesen der neuesten Autoupdater Version ist ein Fehler aufgetreten.";
        public const string Autoupdater_Update_Error = "Beim Bereitstellen des Autoupdater Updates ist ein Fehler aufgetreten.";

        /// <summary>
        /// Logs has only this message, with no not-ready counterpart.
        /// </summary>
        public const string Logs_InternalServerError = "Beim Download der Application Server Log-Dateien ist ein server-interner Fehler aufgetreten.";
    }
}
