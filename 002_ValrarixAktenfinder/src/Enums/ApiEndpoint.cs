/*
 * Lists the server operations that UrlBuilder.GetUrl turns into URLs; each Description attribute
 * repeats its member name. Members are numbered by declaration order from 0, so reordering them
 * changes their numeric values.
 */
using System.ComponentModel;

namespace Valrarix.Aktenfinder.Enums {
    public enum ApiEndpoint {
        /// <summary>
        /// The only member resolved to an unversioned URL, the health check.
        /// </summary>
        [Description("CheckConnection")]
        CheckConnection,

        [Description("Authenticate")]
        Authenticate,

        [Description("ProposeDossiers")]
        ProposeDossiers,

        [Description("ProposeAllDossiers")]
        ProposeAllDossiers,

        [Description("SearchDossiers")]
        SearchDossiers,

        [Description("SearchAllDossiers")]
        SearchAllDossiers,

        [Description("ImportToDossier")]
        ImportToDossier,

        [Description("GetMailboxes")]
        GetMailboxes,

        [Description("ImportHistory")]
        ImportHistory,

        [Description("ImportHistoryDetailed")]
        ImportHistoryDetailed,

        [Description("GetLastCheckedMailDate")]
        GetLastCheckedMailDate,

        [Description("UpdateLastCheckedMailDate")]
        UpdateLastCheckedMailDate,

        [Description("GetMinVersionAddin")]
        GetMinVersionAddin,

        [Description("UpdateAddin")]
        UpdateAddin,

        [Description("GetLatestVersionAutoupdater")]
        GetLatestVersionAutoupdater,

        [Description("UpdateAutoupdater")]
        UpdateAutoupdater,

        [Description("KeepAlive")]
        KeepAlive,

        [Description("RenameTermsGetAll")]
        RenameTermsGetAll,

        [Description("RenameTermsAdd")]
        RenameTermsAdd,

        [Description("RenameTermsUpdate")]
        RenameTermsUpdate,

        [Description("RenameTermsRemove")]
        RenameTermsRemove,

        [Description("RagUserPassword")]
        RagUserPassword,

        [Description("NotaryPrefixes")]
        NotaryPrefixes,

        [Description("RegisterNumberSeparators")]
        RegisterNumberSeparators,

        [Description("DownloadLogs")]
        DownloadLogs,
    }
}
