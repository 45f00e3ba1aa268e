/*
 * Looks up dossiers in the per-type dossier tables for a user, either by a list of reference
 * numbers or by one free-text search term. It also reads a user from a JWT, finds dossiers by mail
 * address and removes duplicate dossiers. The user's accessible dossier types decide which tables
 * are queried, and the lookups for each type run in parallel into a ConcurrentBag. Each lookup
 * opens its own connection, builds a SQL string with LIKE patterns, loads rows inside a
 * transaction it commits straight away, and maps the rows to Dossier objects. When a precise
 * reference-number query finds nothing, a looser query is run and its rows are filtered by a regex
 * per number.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Text.RegularExpressions;
using Valrarix.Api.Caches;
using Valrarix.Api.Helpers;
using Valrarix.Api.Interfaces;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.Components.DependencyInjection;
using Valrarix.DataTransfer.Enums;
using Valrarix.DataTransfer.Models;
using Valrarix.DataTransfer.Models.DTOs;
using Valrarix.GlobalConstants;
using Valrarix.Components.DataAccess.Interfaces;
using ILogger = NLog.ILogger;

namespace Valrarix.Api.Aktenfinder.Helpers;

/// <summary>
/// DossierControllerHelper
/// </summary>
public class DossierControllerHelper
{
    /// <summary>
    /// Selected as the id column by every query here, and read back under the literal name
    /// "AutoRel" in DataRowToDossier, so the two must stay equal.
    /// </summary>
    private const string IdColumnName = "AutoRel";

    /// <summary>
    /// One static RegexHelper shared by every instance; it builds the per-number patterns used in
    /// DtToDossiersByRegexFilterForRefNrs.
    /// </summary>
    private static readonly RegexHelper RegexHelper = new();
    
    /// <summary>
    /// Per-instance service that strips notary prefixes from search input before patterns are built
    /// from it.
    /// </summary>
    private readonly NotaryPrefixService _notaryPrefixService = new NotaryPrefixService();

    /// <summary>
    /// gets the licenses and rights by using JwtToUser
    /// </summary>
    /// <param name="jwt">Jwt token</param>
    /// <returns>User</returns>
    /// <exception cref="ArgumentException">jwt must not be empty.</exception>
    public virtual User GetLicensesAndRights(string jwt)
    {
        // Whitespace-only tokens are rejected here, before any decoding is attempted.
        if (string.IsNullOrWhiteSpace(jwt))
        {
            throw new ArgumentException("jwt must not be empty.");
        }
        // Decoding and the mapping to a User with licenses and rights are left to TokenReader.
        var reader = new TokenReader();
        return reader.JwtToUser(jwt);
    }

    /// <summary>
    /// Gets all active dossiers by the given reference numbers (available in db)
    /// </summary>
    /// <param name="user">user object, with licenses and rights</param>
    /// <param name="dto">ProposeDto</param>
    /// <returns>List of found Dossiers</returns>
    public virtual List<Dossier> GetActiveDossiersForRefNumbers(User user, ProposeDto dto) =>
        DI.Resolve<IDossierCache>().GetDossiersForRefNumbers(user, dto.ReferenceNumbers);

    /// <summary>
    /// Uncached lookup by reference numbers, querying each accessible dossier type once. It throws
    /// for a null user and returns an empty list if the user has no accessible types or the dto has
    /// no numbers.
    /// </summary>
    public virtual List<Dossier> GetDossiersForRefNumbers(User user, ProposeDto dto)
    {
        if (user is null)
        {
            throw new ArgumentNullException(nameof(user));
        }
        
        // A ConcurrentBag is used because the parallel branches below add to it at the same time,
        // so the result order is not fixed.
        var resultBag = new ConcurrentBag<Dossier>();
        var accesibleDossierTypes = DossierUserRightsHelper.GetAccessibleDossierTypes(user);

        // Without this guard the branches would build a WHERE clause from an empty number list;
        // here the method simply returns an empty list.
        if (accesibleDossierTypes.Any() && dto.ReferenceNumbers.Any())
        {
            // Runs the three type lookups concurrently and blocks until all have finished. Each
            // branch runs only if the user may see that type, and each opens its own connection
            // inside GetAllDossiersForReferenceNrs.
            Parallel.Invoke(
                () => {
                    if (accesibleDossierTypes.Contains(DossierType.Dossier))
                    {
                        foreach (var dossier in GetAllDossiersForReferenceNrs(DossierType.Dossier, dto.ReferenceNumbers))
                        {
                            resultBag.Add(dossier);
                        }
                    }
                },
                () => {
                    if (accesibleDossierTypes.Contains(DossierType.Notary))
                    {
                        foreach (var dossier in GetAllDossiersForReferenceNrs(DossierType.Notary, dto.ReferenceNumbers))
                        {
                            resultBag.Add(dossier);
                        }
                    }
                },
                () => {
                    if (accesibleDossierTypes.Contains(DossierType.Incidental))
                    {
                        foreach (var dossier in GetAllDossiersForReferenceNrs(DossierType.Incidental, dto.ReferenceNumbers))
                        {
                            resultBag.Add(dossier);
                        }
                    }
                }
            );
        }

        // Takes a snapshot of the bag once all parallel work has completed.
        return resultBag.ToList();
    }

    
    /// <summary>
    /// Queries one dossier type's table for any of the given numbers. If nothing matches, it falls
    /// back to the looser estimate search. It tags every returned dossier as a reference-number
    /// match.
    /// </summary>
    private IEnumerable<Dossier> GetAllDossiersForReferenceNrs(DossierType dossierType, List<string> refNumbers)
    {
        // The connection is resolved for the context of this dossier type and is disposed when the
        // method returns.
        using var dataAccess = DI.Resolve<IRagDataAccess>();
        using var nexusConnection = dataAccess.GetNexusDbConnection(DossierTypeHelper.ContextForDossierType(dossierType));

        var tableName = DossierDatabaseHelpers.GetTableNameForDossier(dossierType);
        var refNumberColumn = DossierDatabaseHelpers.GetColumnNameForDossier(dossierType);
        var notaryPrefixAddition = string.Empty;
        // Copies the incoming numbers into a new list, so the dto's own list is not what gets
        // passed on to the prefix removal below.
        var potentialrefNumbers = new List<string>();

        foreach (var refNr in refNumbers)
        {
            potentialrefNumbers.Add(refNr);
        }
        
        // The license check does not look at dossierType, so prefixes are stripped for Dossier and
        // Incidental searches too.
        if (DI.Resolve<ILicenseInfo>().LicensedWinMacsNotaryDossiers)
        {
            potentialrefNumbers = _notaryPrefixService.RemoveNotaryPrefixFromRefNumbers(potentialrefNumbers);
        }
        
        // NotariatNr is selected only for notary tables, and only when the cache asks for prefixes
        // on the model. Readers of the result check whether that column exists.
        if (dossierType == DossierType.Notary && NotaryPrefixCache.MustAddNotaryPrefixesToModel())
        {
            notaryPrefixAddition = ", Coalesce(NotariatNr, '') as NotariatNr";
        }

        // Produces one LIKE condition per number, joined with OR.
        var whereRefNrQuery = GetRefNrWhereQueryForPotentialRefNrs(potentialrefNumbers, refNumberColumn);
        // The reference column and wegen keep their own names here, unlike the other queries that
        // alias them as ReferenceNumber and Cause. These rows are mapped by
        // DataTableService.DataTableToDossiers, not by DataRowToDossier.
        var queryString = 
        $"SELECT {IdColumnName}, Coalesce({refNumberColumn},'') as {refNumberColumn}{notaryPrefixAddition}, Cast(Coalesce(Sache, '') as nvarchar(100)) as Sache, \r\n" +
        $"                                        cast(Coalesce(wegen, '') as nvarchar(100)) as wegen, SBRA as Lawyer, SBintern as Clerk \r\n" +
        $"                                     FROM {tableName}\r\n" +
        $"                                     WHERE {whereRefNrQuery};";
        
        using var selectCmd = nexusConnection.CreateCommand(queryString);
        selectCmd.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");
        // The select runs inside a transaction that is committed right after the table is loaded.
        // Nothing is written.
        using var transaction = nexusConnection.BeginTransaction();
        using (var toBeFilteredDt = nexusConnection.LoadDataTable(selectCmd, transaction))
        {
            transaction.Commit();
            var resultDossiers = DataTableService.DataTableToDossiers(toBeFilteredDt, dossierType).ToList();
            // The fallback gets the prefix-stripped numbers, not the original dto numbers.
            if (!resultDossiers.Any())
            {
                resultDossiers = GetDossiersForRefNumbersEstimate(potentialrefNumbers, dossierType);
            }
            // Applied after the fallback as well, so estimated matches carry the same link type.
            resultDossiers = AddProposalReasonRefNumberToDossiers(resultDossiers);
            return resultDossiers;
        }
    }

    /// <summary>
    /// Builds a fuzzy match for each number. The first non-digit character is taken as the
    /// delimiter ('/' if there is none). Each part is wrapped in % and the parts are rejoined with
    /// that delimiter. Example: "33/10" becomes "%33%/%10%", and "3310" has no delimiter, so it
    /// becomes "%3310%".
    /// </summary>
    private string GetRefNrWhereQueryForPotentialRefNrs(List<string> refNumbers, string refNumberColumnName)
    {
        var whereRefNrQuery = string.Empty;
        
        for (int i = 0; i < refNumbers.Count; i++)
        {
            var refNumberDelimiter = refNumbers[i].Where(c => !char.IsDigit(c)).FirstOrDefault('/');
            var parts = refNumbers[i].Split(refNumberDelimiter);
            
            // The column is upper-cased in SQL while the pattern is used as given. The finished
            // pattern is escaped so that quotes stay inside the literal.
            whereRefNrQuery += $"Upper({refNumberColumnName}) LIKE '{EscapeSqlLiteral(string.Join(refNumberDelimiter,parts.Select(x => "%" + x + "%")))}'";
                
            // OR is added between conditions only, never after the last one.
            if (i < refNumbers.Count - 1)
            {
                whereRefNrQuery += " OR ";
            }
        }

        return whereRefNrQuery;
    }

    /// <summary>
    /// Doubles single quotes so a value stays inside one SQL string literal, for example "O'Neil"
    /// becomes "O''Neil". Table and column names come from DossierDatabaseHelpers and are not
    /// passed through here.
    /// </summary>
    private static string EscapeSqlLiteral(string value) => value.Replace("'", "''");

    /// <summary>
    /// Changes the given dossiers in place and returns the same list instance.
    /// </summary>
    private static List<Dossier> AddProposalReasonRefNumberToDossiers(List<Dossier> dossiers)
    {
        foreach (var dossier in dossiers)
        {
            dossier.MailTableLinkType = DossierMailTableLinkType.RefNumberDossierMatch;
        }
        return dossiers;
    }

    /// <summary>
    /// Gets all Dossiers from the given references numbers. Using a different Regex
    /// </summary>
    /// <param name="refNumbers"></param>
    /// <param name="dossierType"></param>
    /// <returns></returns>
    private static List<Dossier> GetDossiersForRefNumbersEstimate(List<string> refNumbers, DossierType dossierType)
    {
        // Builds the same delimiter-based patterns as GetRefNrWhereQueryForPotentialRefNrs,
        // queries the table, and then narrows the rows with a regex for each number. Any failure
        // is logged and rethrown.
        try
        {
            var tableName = DossierDatabaseHelpers.GetTableNameForDossier(dossierType);
            var refNumberColumn = DossierDatabaseHelpers.GetColumnNameForDossier(dossierType);
            var notaryPrefixAddition = string.Empty;
            if (dossierType == DossierType.Notary && NotaryPrefixCache.MustAddNotaryPrefixesToModel())
            {
                notaryPrefixAddition = ", Coalesce(NotariatNr, '') as NotariatNr";
            }

            // One pattern per number: for example "12-4" uses '-' as its delimiter and becomes
            // "%12%-%4%".
            var queryRefNrHelper = new List<string>();
            foreach (var refNr in refNumbers)
            {
                var refNumberDelimiter = refNr.Where(c => !char.IsDigit(c)).FirstOrDefault('/');
                var parts = refNr.Split(refNumberDelimiter);
                    
                queryRefNrHelper.Add(string.Join(refNumberDelimiter,parts.Select(x => "%" + x + "%")));
            }

            // The aliases ReferenceNumber and Cause must match the names that DataRowToDossier
            // reads. NotariatNr is appended last here.
            var queryString =
                $"SELECT {IdColumnName}, Coalesce({refNumberColumn},'') as ReferenceNumber, " +
                $"cast(Coalesce(Sache,'') as nvarchar(100)) as Sache, " +
                $"cast(Coalesce(wegen,'') as nvarchar(100)) as Cause, SBRA as Lawyer, SBintern as Clerk{notaryPrefixAddition} " +
                $"FROM {tableName} WHERE ";

            // Unlike the main query, the column is compared without Upper here.
            for (int i = 0; i < queryRefNrHelper.Count; i++)
            {
                queryString += $"{refNumberColumn} LIKE '{EscapeSqlLiteral(queryRefNrHelper[i])}'";
                if (i < queryRefNrHelper.Count - 1)
                {
                    queryString += " OR ";
                }
            }

            using var dataAccess = DI.Resolve<IRagDataAccess>();
            using var nexusConnection = dataAccess.GetNexusDbConnection(DossierTypeHelper.ContextForDossierType(dossierType));
            
            using var selectCmd = nexusConnection.CreateCommand(queryString);
            selectCmd.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");
            using var transaction = nexusConnection.BeginTransaction();
            using var toBeFilteredDt = nexusConnection.LoadDataTable(selectCmd, transaction);
            transaction.Commit();
            // The LIKE step only pre-selects rows. The regex filter against the original numbers
            // decides what is returned.
            return DtToDossiersByRegexFilterForRefNrs(toBeFilteredDt, refNumbers, dossierType);
        }
         catch (Exception e)
         {
             // The exception is logged and rethrown with throw; so the stack trace is kept.
             DI.Resolve<ILogger>().Error(e, "Error searching dossiers with zero fillup logic.");
             throw;
         }
        
    }

    /// <summary>
    /// This is a slower but more exhaustive approach than just > DataTableToDossiers, compared to DataRowToDossier function
    /// Because: it uses the regexer with the "with" part first, e. g. so that a search for reference number 33/10 WEG will not result in different dossiers responses 33/10 vs 33/10 WEG.
    /// </summary>
    /// <param name="dt"></param>
    /// <param name="referenceNumbers">List of ref numbers to compare with</param>
    /// <param name="dossierType"></param>
    /// <returns></returns>
    private static List<Dossier> DtToDossiersByRegexFilterForRefNrs(DataTable dt, List<string> referenceNumbers, DossierType dossierType)
    {
            // For each number, every row is checked. A row that matches several numbers is added
            // once per matching number, and RemoveDuplicateDossiers can collapse such repeats.
            var dossiers = new List<Dossier>();
            foreach (var refNr in referenceNumbers)
            {
                // The pattern is built once per number and reused for all rows.
                var refNrRegex = RegexHelper.GetRegexPatternForRefNumber(refNr);
                foreach (var row in dt.Rows)
                {
                    var line = row as DataRow;
                    var dossier = DataRowToDossier(line!, dossierType);
                    // The regex is applied to the mapped ReferenceNumber, which the SQL Coalesce
                    // keeps non-null.
                    var m = Regex.Match(dossier.ReferenceNumber, refNrRegex.ToString());
                    if (m.Success)
                    {
                        dossiers.Add(DataRowToDossier(line!,dossierType));
                    }
                }
            }
            return dossiers;
    }

    /// <summary>
    /// Maps one row from the estimate or search queries. Field&lt;Guid&gt; needs AutoRel to be a
    /// Guid column and throws otherwise. The ! operators only silence nullability warnings, while
    /// the Coalesce calls in SQL keep ReferenceNumber, Sache and Cause non-null. Lawyer and Clerk
    /// may be null.
    /// </summary>
    private static Dossier DataRowToDossier(DataRow dtRow, DossierType dossierType)
    {
        var dossier = new Dossier
        {
            Id = dtRow.Field<Guid>("AutoRel"),
            ReferenceNumber = dtRow.Field<string>("ReferenceNumber")!,
            Case = dtRow.Field<string>("Sache")!,
            Cause = dtRow.Field<string>("Cause")!,
            Type = dossierType,
            Lawyer = dtRow.Field<string>("Lawyer"),
            Clerk = dtRow.Field<string>("Clerk"),
        };
        if (dossierType == DossierType.Notary)
        {
            // NotariatNr is only present when the query added it. A missing column or a null value
            // gives an empty string.
            dossier.NotaryPrefix = dtRow.Table.Columns.Contains("NotariatNr") ? dtRow.Field<string>("NotariatNr") ?? string.Empty : string.Empty;
        }
            
        return dossier;
    }
    
    /// <summary>
    /// Gets all Dossiers from the Multradis Live Db depending of the user
    /// </summary>
    /// <returns>List of found Dossiers</returns>
    public virtual List<Dossier>? GetDossiersForQuery(User user, string toSearch) => DI.Resolve<IDossierCache>().GetDossiersForQuery(user, toSearch);

    /// <summary>
    /// Uncached free-text search. It throws for a null user, and Trim throws for a null toSearch. A
    /// blank term or a user with no accessible types gives an empty list.
    /// </summary>
    public virtual List<Dossier>? GetAllDossiersForQuery(User user, string toSearch)
    {
        if (user is null)
        {
            throw new ArgumentNullException(nameof(user));
        }
        
        var resultBag = new ConcurrentBag<Dossier>();
        var accesibleDossierTypes = DossierUserRightsHelper.GetAccessibleDossierTypes(user);

        if (accesibleDossierTypes.Any() && !string.IsNullOrEmpty(toSearch.Trim()))
        {
            // Upper-cased and trimmed once and shared by all parallel iterations. The raw toSearch
            // is still used for the '/' and digit checks.
            var normalizedToSearch = toSearch.Trim().ToUpper();
            
            // One iteration per accessible type. The flags are local, so each type decides its own
            // fallback on its own.
            Parallel.ForEach(accesibleDossierTypes, dossierType => {
                var isReferenceNumberSearch = false;
                var isCaseSearch = false;

                // Input with a '/' or any digit first tries the case-number or reference-number
                // search, which sets the two flags.
                if (toSearch.Contains('/') || toSearch.Any(char.IsDigit))
                {
                    var dossiers = GetDossiersForCaseOrReferenceNrSearch(
                        dossierType, 
                        toSearch, 
                        normalizedToSearch, 
                        out isReferenceNumberSearch, 
                        out isCaseSearch).ToList();
                    
                    foreach (var dossier in dossiers)
                    {
                        resultBag.Add(dossier);
                    }
                }

                // If the precise search did not classify the input, an approximate search runs.
                // Input containing spaces, such as "MUELLER BAU", needs every word in Sache; a
                // single word is matched against Sache or the reference column.
                if (!isReferenceNumberSearch && !isCaseSearch)
                {
                    if (normalizedToSearch.Contains(' '))
                    {
                        var dossiers = GetDossiersForCaseSearchApproximateMultiPart(dossierType, normalizedToSearch).ToList();
                        foreach (var dossier in dossiers)
                        {
                            resultBag.Add(dossier);
                        }
                    }
                    else
                    {
                        var dossiers = GetDossiersForCaseOrReferenceNumberApprox(dossierType, normalizedToSearch).ToList();
                        foreach (var dossier in dossiers)
                        {
                            resultBag.Add(dossier);
                        }
                    }
                }
            });
        }

        return resultBag.ToList();
    }

    /// <summary>
    /// Not an iterator, so the out flags are final when the call returns. The caller uses them to
    /// decide whether to fall back. It returns an empty sequence when the input is neither a case
    /// search nor a reference search.
    /// </summary>
    private IEnumerable<Dossier> GetDossiersForCaseOrReferenceNrSearch(DossierType dossierType, string toSearch, string normalizedToSearch, 
        out bool isReferenceNumberSearch, out bool isCaseSearch)
    {
        try
        {
            // The out parameters are assigned first because every path, including one that ends in
            // the rethrow, must have assigned them.
            isReferenceNumberSearch = false;
            isCaseSearch = false;
            
            using var dataAccess = DI.Resolve<IRagDataAccess>();
            using var nexusConnection = dataAccess.GetNexusDbConnection(DossierTypeHelper.ContextForDossierType(dossierType));
            
            // Stays null unless one of the branches below chooses a search, and the check further
            // down ensures it is only used after that.
            IDbCommand selectCmd = null;

            var tableName = DossierDatabaseHelpers.GetTableNameForDossier(dossierType);
            var refNumberColumn = DossierDatabaseHelpers.GetColumnNameForDossier(dossierType);
            var notaryPrefixAddition = string.Empty;
            if (dossierType == DossierType.Notary && NotaryPrefixCache.MustAddNotaryPrefixesToModel())
            {
                notaryPrefixAddition = ", Coalesce(NotariatNr, '') as NotariatNr";
            }

            // case numbers search:
            if (toSearch.Contains("./."))
            {
                // "./." separates parties in Sache. Example: "MUELLER ./. SCHMIDT" becomes
                // "MUELLER / SCHMIDT", is split on '/', and each part is trimmed, which gives
                // "%MUELLER%/%SCHMIDT%".
                var splittingRegex = Regex.Split(normalizedToSearch.Replace("./.", "/"), "/");
                
                selectCmd = nexusConnection.CreateCommand($"SELECT {IdColumnName}, Coalesce({refNumberColumn},'') as ReferenceNumber{notaryPrefixAddition}, Cast(Coalesce(Sache, '') as nvarchar(100)) as Sache, \r\n" +
                $"                                cast(Coalesce(wegen, '') as nvarchar(100)) as Cause, SBRA as Lawyer, SBintern as Clerk \r\n" +
                $"                            FROM {tableName}\r\n" +
                $"                            WHERE Upper(Sache) LIKE '{EscapeSqlLiteral(string.Join("/",splittingRegex.Select(x => "%" + x.Trim() + "%")))}'");
                
                isCaseSearch = true;
            }
            else
            {
                // Records whether a LIKE has already been attached to the open "WHERE
                // Upper(column)" text. This decides whether the notary part below starts a new OR
                // condition or completes that first comparison.
                var whereCauseRefSpecificPropertyFound = false;
                var queryString = $"SELECT {IdColumnName}, Coalesce({refNumberColumn},'') as ReferenceNumber{notaryPrefixAddition}, \r\n" +
                $"                                Cast(Coalesce(Sache, '') as nvarchar(100)) as Sache, cast(Coalesce(wegen, '') as nvarchar(100)) as Cause, \r\n" +
                $"                                SBRA as Lawyer, SBintern as Clerk \r\n" +
                $"                            FROM {tableName}\r\n" +
                $"                            WHERE Upper({refNumberColumn})";
                var toSearchWithoutPrefix = _notaryPrefixService.RemoveNotaryPrefixFromRefNumber(toSearch);
                // Every non-digit counts, spaces included. So "33/10" (one) is treated as a
                // reference number, while "33/10 WEG" is not.
                var amountOfSpecialChars = toSearchWithoutPrefix.Count(c => !char.IsDigit(c));
                if (amountOfSpecialChars == 1)
                {
                    var refNumberDelimiter = toSearchWithoutPrefix.Where(c => !char.IsDigit(c)).FirstOrDefault('/');
                    var parts = toSearchWithoutPrefix.Split(refNumberDelimiter);
                    // Completes the open WHERE with a pattern such as "%33%/%10%".
                    queryString += $" LIKE '{EscapeSqlLiteral(string.Join(refNumberDelimiter,parts.Select(x => "%" + x + "%")))}'";
                    whereCauseRefSpecificPropertyFound = true;
                    isReferenceNumberSearch = true;
                }

                // check notaryPrefix if not all prefixes are removed and it wasn't removed (in the first ref number where statement).
                if (dossierType == DossierType.Notary && _notaryPrefixService.SearchNotaryPrefixRefNumbers())
                {
                    // Uses the upper-cased raw input, so it can differ from the first pattern
                    // built from toSearch as typed.
                    var toSearchWithoutAnyPrefix = _notaryPrefixService.RemoveNotaryPrefixFromRefNumber(toSearch.ToUpper());
                    var refNumberDelimiter = toSearchWithoutAnyPrefix.Where(c => !char.IsDigit(c)).FirstOrDefault('/');
                    var parts = toSearchWithoutAnyPrefix.Split(refNumberDelimiter);
                    
                    if (whereCauseRefSpecificPropertyFound)
                    {
                        queryString += $" OR {refNumberColumn} LIKE '{EscapeSqlLiteral(string.Join(refNumberDelimiter,parts.Select(x => "%" + x + "%")))}'";
                    }
                    else
                    {
                        queryString += $" LIKE '{EscapeSqlLiteral(string.Join(refNumberDelimiter,parts.Select(x => "%" + x + "%")))}'";
                    }
                    // Set even when the single-delimiter test failed, so notary searches can be
                    // reference searches on their own.
                    isReferenceNumberSearch = true;
                }

                // A command is created only for a reference search. Otherwise selectCmd stays null
                // and no query runs.
                if (isReferenceNumberSearch)
                {
                    selectCmd = nexusConnection.CreateCommand(queryString);
                }
            }

            // Reaching this block means one of the branches above has assigned selectCmd.
            if (isCaseSearch || isReferenceNumberSearch)
            {
                selectCmd.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");
                using var transaction = nexusConnection.BeginTransaction();
                using var toBeFilteredDt = nexusConnection.LoadDataTable(selectCmd, transaction);
                transaction.Commit();
                if (isReferenceNumberSearch && !isCaseSearch && toBeFilteredDt.Rows.Count == 0)
                {
                    return DtToDossiersByRegexFilterForRefNrs(toBeFilteredDt, [normalizedToSearch], dossierType);
                }
                // Rows are mapped by DataTableService.DataTableFromDbToDossiers. The case and
                // approximate searches map their rows the same way.
                return DataTableService.DataTableFromDbToDossiers(toBeFilteredDt, dossierType);
            }
            else
            {
                // An empty result here, with both flags false, makes the caller run an approximate
                // search.
                return Enumerable.Empty<Dossier>();
            }
        } 
        catch (Exception e)
        {
            // The log message includes the raw search text and the dossier type. The exception is
            // then rethrown.
            DI.Resolve<ILogger>().Error(e, $"Error getting dossiers for case or reference number '{toSearch}' for dossier type {dossierType}.");
            throw;
        }
    }
    
    /// <summary>
    /// Requires every space-separated word of the search term to occur in Sache. Example: "MUELLER
    /// BAU" gives "(Upper(Sache) LIKE '%MUELLER%') AND (Upper(Sache) LIKE '%BAU%')". A double space
    /// yields an empty word, whose "%%" condition only requires Sache to be non-null.
    /// </summary>
    private static IEnumerable<Dossier> GetDossiersForCaseSearchApproximateMultiPart(DossierType dossierType, string normalizedToSearch)
    {
        try
        {
            using var dataAccess = DI.Resolve<IRagDataAccess>();
            using var nexusConnection = dataAccess.GetNexusDbConnection(DossierTypeHelper.ContextForDossierType(dossierType));
            
            var tableName = DossierDatabaseHelpers.GetTableNameForDossier(dossierType);
            var refNumberColumn = DossierDatabaseHelpers.GetColumnNameForDossier(dossierType);
            var notaryPrefixAddition = string.Empty;
            if (dossierType == DossierType.Notary && NotaryPrefixCache.MustAddNotaryPrefixesToModel())
            {
                notaryPrefixAddition = ", Coalesce(NotariatNr, '') as NotariatNr";
            }

            var splittingUserFilter = normalizedToSearch.Split(' ');
            
            var queryString = $"SELECT {IdColumnName}, Coalesce({refNumberColumn},'') as ReferenceNumber{notaryPrefixAddition}, \r\n" +
                            $"                                    Cast(Coalesce(Sache, '') as nvarchar(100)) as Sache, cast(Coalesce(wegen, '') as nvarchar(100)) as Cause, \r\n" +
                            $"                                    SBRA as Lawyer, SBintern as Clerk \r\n" +
                            $"                                FROM {tableName}\r\n" +
                            $"                                WHERE {string.Join(" AND ", splittingUserFilter.Select(x => $"(Upper(Sache) LIKE '%" + EscapeSqlLiteral(x.Trim()) + "%')"))}";
            using var selectCmd = nexusConnection.CreateCommand(queryString);
            selectCmd.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");
            using var transaction = nexusConnection.BeginTransaction();
            using var toBeFilteredDt = nexusConnection.LoadDataTable(selectCmd, transaction);
            transaction.Commit();
            return DataTableService.DataTableFromDbToDossiers(toBeFilteredDt, dossierType);
        }
        catch (Exception e)
        {
            DI.Resolve<ILogger>().Error(e, $"Error getting dossiers for multi-part case '{normalizedToSearch}' for dossier type {dossierType}.");
            throw;
        }
    }

    /// <summary>
    /// Matches a single word against either Sache or the reference column. The word is escaped once
    /// and used in both LIKE conditions.
    /// </summary>
    private static IEnumerable<Dossier> GetDossiersForCaseOrReferenceNumberApprox(DossierType dossierType, string normalizedToSearch)
    {
        try
        {
            using var dataAccess = DI.Resolve<IRagDataAccess>();
            using var nexusConnection = dataAccess.GetNexusDbConnection(DossierTypeHelper.ContextForDossierType(dossierType));
            
            var tableName = DossierDatabaseHelpers.GetTableNameForDossier(dossierType);
            var refNumberColumn = DossierDatabaseHelpers.GetColumnNameForDossier(dossierType);
            var notaryPrefixAddition = string.Empty;
            if (dossierType == DossierType.Notary && NotaryPrefixCache.MustAddNotaryPrefixesToModel())
            {
                notaryPrefixAddition = ", Coalesce(NotariatNr, '') as NotariatNr";
            }

            var escapedToSearch = EscapeSqlLiteral(normalizedToSearch);
            var queryString = $"SELECT {IdColumnName}, Coalesce({refNumberColumn},'') as ReferenceNumber{notaryPrefixAddition}, \r\n" +
                                $"                                    Cast(Coalesce(Sache, '') as nvarchar(100)) as Sache, cast(Coalesce(wegen, '') as nvarchar(100)) as Cause, \r\n" +
                                $"                                    SBRA as Lawyer, SBintern as Clerk \r\n" +
                                $"                                FROM {tableName}\r\n" +
                                $"                                WHERE (Upper(Sache) LIKE '%{escapedToSearch}%') OR (Upper({refNumberColumn}) LIKE '%{escapedToSearch}%')";
            using var selectCmd = nexusConnection.CreateCommand(queryString);
            selectCmd.CommandTimeout = AppSettingsReader.GetIntValue("Database:LongRunningCommandTimeoutMs");
            using var transaction = nexusConnection.BeginTransaction();
            using var toBeFilteredDt = nexusConnection.LoadDataTable(selectCmd, transaction);
            transaction.Commit();
            return DataTableService.DataTableFromDbToDossiers(toBeFilteredDt, dossierType);
        }
        catch (Exception e)
        {
            DI.Resolve<ILogger>().Error(e, $"Error getting dossiers for single-part case or reference number '{normalizedToSearch}' for dossier type {dossierType}.");
            throw;
        }
    }


    /// <summary>
    /// Gets all active dossiers from given mailaddresses in dto. it searches from notary, and dossier (and incidental if set)
    /// </summary>
    /// <param name="user">user object with rights and licenses</param>
    /// <param name="dto">ProposeDto</param>
    /// <returns>List of found Dossiers</returns>
    public List<Dossier> GetActiveDossiersForAddresses(User user, ProposeDto dto)
    {
        // The argument checks sit inside the try, so a null user or dto is also logged before
        // being rethrown. The search itself is left to the resolved ISearchDossierByMailAddresses.
        try
        {
            if (user is null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            if (dto is null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            var mailSearch = DI.Resolve<ISearchDossierByMailAddresses>();
            return mailSearch.SearchDossiersForAddresses(user, dto);
        }
        catch (Exception e)
        {
            DI.Resolve<ILogger>().Error(e);
            throw;
        }
    }

    /// <summary>
    /// Remove duplicates out of a list of dossiers. Duplicates need the same id and dossierType
    /// </summary>
    /// <param name="list">List of dossiers</param>
    /// <returns>List without duplicated</returns>
    internal static List<Dossier> RemoveDuplicateDossiers(IEnumerable<Dossier> list)
    {
        // The key is the Id text followed by the Type name, so the same Id in two dossier types
        // stays as two entries. The first occurrence wins and the input order is kept.
        var hash = new HashSet<string>();
        var dossierList = new List<Dossier>();
        
        foreach (var dossier in list)
        {
            var hashString = dossier.Id.ToString() + dossier.Type;
            if (hash.Contains(hashString) == false)
            {
                dossierList.Add(dossier);
                hash.Add(hashString);
            }
        }
        return dossierList;
    }
}
