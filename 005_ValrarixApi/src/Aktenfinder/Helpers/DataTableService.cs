/*
 * Turns the rows of ADO.NET DataTables into the API's model objects, one static mapper per model.
 * Each mapper walks every row in order and returns a new list with one object per row, so an empty
 * table yields an empty collection. Columns are read by name through DataRow.Field<T>. A missing
 * column throws, a DBNull in a non-nullable Guid, int, bool or DateTime throws, and a DBNull
 * string comes back as null. No state is kept between calls.
 */
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Api.Caches;
using Valrarix.Api.Helpers;
using Valrarix.Api.Models.Mails;
using Valrarix.Api.Types;
using Valrarix.Components.GlobalTypes;
using Valrarix.DataTransfer.Enums;
using Valrarix.DataTransfer.Models;
using System.Collections.Generic;
using System.Data;

namespace Valrarix.Api.Aktenfinder.Helpers;

public static class DataTableService
{
    /// <summary>
    /// Expects a result whose reference-number column depends on the dossier type, as
    /// DossierDatabaseHelpers.GetColumnNameForDossier reports, and whose cause text sits in
    /// 'wegen'. Every dossier gets the passed type.
    /// </summary>
    public static IEnumerable<Dossier> DataTableToDossiers(DataTable dt, DossierType type)
    {
        var columnName = DossierDatabaseHelpers.GetColumnNameForDossier(type);
        var dossiers = new List<Dossier>();
        for (var i = 0; i < dt.Rows.Count; i++)
        {
            var dossier = new Dossier
            {
                Id = dt.Rows[i].Field<Guid>("AutoRel"),
                ReferenceNumber = dt.Rows[i].Field<string>(columnName),
                NotaryPrefix = type == DossierType.Notary && NotaryPrefixCache.MustAddNotaryPrefixesToModel()
                    ? dt.Rows[i].Field<string>("NotariatNr") 
                    : null,
                Case = dt.Rows[i].Field<string>("Sache"),
                Cause = dt.Rows[i].Field<string>("wegen"),
                Lawyer = dt.Rows[i].Field<string>("Lawyer"),
                Clerk = dt.Rows[i].Field<string>("Clerk"),
                Type = type,
            };
            dossiers.Add(dossier);
        }

        return dossiers;
    }
    /// <summary>
    /// Same mapping as DataTableToDossiers, but for tables whose reference number and cause already
    /// sit under the fixed names 'ReferenceNumber' and 'Cause', so no column lookup by type is
    /// made.
    /// </summary>
    public static IEnumerable<Dossier> DataTableFromDbToDossiers(DataTable dt, DossierType type)
    {
        var dossiers = new List<Dossier>();
        for (var i = 0; i < dt.Rows.Count; i++)
        {
            var dossier = new Dossier
            {
                Id = dt.Rows[i].Field<Guid>("AutoRel"),
                ReferenceNumber = dt.Rows[i].Field<string>("ReferenceNumber"),
                NotaryPrefix = type == DossierType.Notary && NotaryPrefixCache.MustAddNotaryPrefixesToModel()
                    ? dt.Rows[i].Field<string>("NotariatNr")
                    : null,
                Case = dt.Rows[i].Field<string>("Sache"),
                Cause = dt.Rows[i].Field<string>("Cause"),
                Lawyer = dt.Rows[i].Field<string>("Lawyer"),
                Clerk = dt.Rows[i].Field<string>("Clerk"),
                Type = type,
            };

            dossiers.Add(dossier);
        }

        return dossiers;
    }

    /// <summary>
    /// Every node gets the caller's dossier type, and MasterLink becomes the owning dossier id.
    /// ParentLink is read as a non-nullable Guid, so a row whose ParentLink is DBNull throws
    /// InvalidCastException.
    /// </summary>
    public static List<RegisterNode> DataTableToRegisterNodes(DataTable dt, DossierType dossierType)
    {
        var registerNodes = new List<RegisterNode>();
        for (var i = 0; i < dt.Rows.Count; i++)
        {
            var registerNode = new RegisterNode
            {
                Id =  dt.Rows[i].Field<Guid>("AutoRel"),
                DossierId =  dt.Rows[i].Field<Guid>("MasterLink"),
                DossierType = dossierType,
                Description =  dt.Rows[i].Field<string>("Bezeichnung"),
                Parentlink =  dt.Rows[i].Field<Guid>("ParentLink")
            };
            registerNodes.Add(registerNode);
        }
        return registerNodes;
    }

    /// <summary>
    /// AktenArt is copied as the raw int into DossierType without conversion, unlike
    /// MapDataTableToExRefNumbers. SBKuerzel becomes the name and Postempfaenger the mailbox flag.
    /// </summary>
    public static IEnumerable<DossierClerk> MapDataTableToDossierClerks(DataTable dt)
    {
        var dossierClerks = new List<DossierClerk>();
        for (var i = 0; i < dt.Rows.Count; i++)
        {
            var dossierClerk = new DossierClerk
            {
                Id =  dt.Rows[i].Field<Guid>("AutoRel"),
                DossierId =  dt.Rows[i].Field<Guid>("Aktenlink"),
                DossierType =  dt.Rows[i].Field<int>("AktenArt"),
                Name =  dt.Rows[i].Field<string>("SBKuerzel"),
                IsMailboxRecipient = dt.Rows[i].Field<bool>("Postempfaenger")
            };
            dossierClerks.Add(dossierClerk);
        }

        return dossierClerks;
    }

    /// <summary>
    /// MasterArt is turned into a DossierType through DossierTypeHelper, while AZArt stays a plain
    /// int and AZ holds the reference number text.
    /// </summary>
    public static IEnumerable<ExternalReferenceNumber> MapDataTableToExRefNumbers(DataTable dt)
    {
        var dossierEntries = new List<ExternalReferenceNumber>();

        for (var i = 0; i < dt.Rows.Count; i++)
        {
            var entry = new ExternalReferenceNumber 
            {
                Id = dt.Rows[i].Field<Guid>("AutoRel"),
                DossierType = DossierTypeHelper.MasterArtToDossierType(dt.Rows[i].Field<int>("MasterArt")),
                DossierId = dt.Rows[i].Field<Guid>("MasterLink"),
                Type =  dt.Rows[i].Field<int>("AZArt"),
                ReferenceNumber = dt.Rows[i].Field<string>("AZ")
            };

            dossierEntries.Add(entry);
        }
        return dossierEntries;
    }

    public static IEnumerable<HistoriePlusEntry> MapDataTableToHistoriePlusEntries(DataTable dt)
    {
        var entries = new List<HistoriePlusEntry>();

        for (var i = 0; i < dt.Rows.Count; i++)
        {
            var entry = new HistoriePlusEntry()
            {
                Id = dt.Rows[i].Field<Guid>("AutoRel") + "-" + dt.Rows[i].Field<int>("MasterArt") ,
                HistoriePlusAutoRel = dt.Rows[i].Field<Guid>("AutoRel"),
                DossierType = DossierTypeHelper.MasterArtToDossierType(dt.Rows[i].Field<int>("MasterArt")),
                DossierAutoRel = dt.Rows[i].Field<Guid>("Masterlink"),
            };

            entries.Add(entry);
        }

        return entries;
    }

    /// <summary>
    /// Null strings become string.Empty, so the text fields are never null, but the three date
    /// columns must hold values or Field&lt;DateTime&gt; throws.
    /// </summary>
    public static IEnumerable<Mail> MapDataTableToMails(DataTable dt)
    {
        var mails = new List<Mail>();

        for (var i = 0; i < dt.Rows.Count; i++)
        {
            var mail = new Mail
            {
                AutoRel =  dt.Rows[i].Field<Guid>("AutoRel"),
                Hash = dt.Rows[i].Field<string>("Hash") ?? string.Empty,
                CreateDate =  dt.Rows[i].Field<DateTime>("CreateDate"),
                CreateUser =  dt.Rows[i].Field<string>("CreateUser") ?? string.Empty,
                SenderName =  dt.Rows[i].Field<string>("SenderName")  ?? string.Empty,
                SentOn =  dt.Rows[i].Field<DateTime>("SentOn"),
                ReceivedTime =  dt.Rows[i].Field<DateTime>("ReceivedTime"),
                Subject =  dt.Rows[i].Field<string>("Subject") ?? string.Empty
            };

            mails.Add(mail);
        }
        
        return mails;
    }

    public static IEnumerable<MailImportInfo> MapDataTableToMailImportInfos(DataTable dt)
    {
        var mailImports = new List<MailImportInfo>();

        for (var i = 0; i < dt.Rows.Count; i++)
        {
            var mailInfo = new MailImportInfo
            {
                AutoRel =  dt.Rows[i].Field<Guid>("AutoRel"),
                MailItemAutoRel =  dt.Rows[i].Field<Guid>("MailItemAutoRel"),
                CreateDate =  dt.Rows[i].Field<DateTime>("CreateDate"),
                CreateUser =  dt.Rows[i].Field<string>("CreateUser") ?? string.Empty,
                RagProduct =  (RagProduct) dt.Rows[i].Field<int>("RagProduct"),
                HistoriePlusAutoRel =  dt.Rows[i].Field<Guid>("HistoriePlusAutoRel")
            };

            mailImports.Add(mailInfo);
        }
        return mailImports;
    }

    /// <summary>
    /// Entries are built through the constructor in this order: id, 'Benutzer' text, the caller's
    /// type, dossier id and the read-only flag.
    /// </summary>
    public static IEnumerable<WmSafeGuardMasterDossierInfo> MapDataTableToSafeGuardInfos(DataTable dt, DossierType type)
    {
        var entries = new List<WmSafeGuardMasterDossierInfo>();

        for (var i = 0; i < dt.Rows.Count; i++)
        {
            var entry = new WmSafeGuardMasterDossierInfo(
                dt.Rows[i].Field<Guid>("Id"),
                dt.Rows[i].Field<string>("Benutzer"),
                type,
                dt.Rows[i].Field<Guid>("DossierId"),
                dt.Rows[i].Field<bool>("ReadOnly"));

            entries.Add(entry);
        }

        return entries;
    }

    public static IEnumerable<MailImportHistory> MapDataTableToMailImportHistory(DataTable dt)
    {
        var entries = new List<MailImportHistory>();

        for (var i = 0; i < dt.Rows.Count; i++)
        {
            var mailImportHistory = new MailImportHistory()
            {
                UserId = dt.Rows[i].Field<Guid>("UserId"),
                LastCheckedMailDate = dt.Rows[i].Field<DateTime?>("LastCheckedMailDate")
            };

            entries.Add(mailImportHistory);
        }

        return entries;
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException when two rows share a Key and ArgumentNullException
    /// when a Key is DBNull. A DBNull 'Inhalt' is stored as a null value.
    /// </summary>
    public static Dictionary<string, string> MapDataTableToDictionary(DataTable dt)
    {
        var dictionary = new Dictionary<string, string>();

        for (var i = 0; i < dt.Rows.Count; i++)
        {
            dictionary.Add(dt.Rows[i].Field<string>("Key"), dt.Rows[i].Field<string>("Inhalt"));
        }

        return dictionary;
    }

    /// <summary>
    /// DossierType is kept as the stored int, and every id column, including DossierRightId, must
    /// be non-null.
    /// </summary>
    public static IEnumerable<WmSafeGuardAccessRightDossierInfo> MapDataTableToSafeGuardAccessEntries(DataTable dt)
    {
        var entries = new List<WmSafeGuardAccessRightDossierInfo>();

        for (var i = 0; i < dt.Rows.Count; i++)
        {
            var entry = new WmSafeGuardAccessRightDossierInfo(
                dt.Rows[i].Field<Guid>("Id"),
                dt.Rows[i].Field<Guid>("UserId"),
                dt.Rows[i].Field<int>("DossierType"),
                dt.Rows[i].Field<Guid>("DossierId"),
                dt.Rows[i].Field<Guid>("DossierRightId"));

            entries.Add(entry);
        }

        return entries;
    }
}
