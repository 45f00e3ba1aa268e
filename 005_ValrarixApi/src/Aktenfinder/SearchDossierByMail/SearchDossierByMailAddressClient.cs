/*
 * Finds dossiers linked to e-mail addresses by querying a shared in-memory cache table, limited to
 * the dossier types the user may access. Each public search builds an address list from a propose
 * DTO, a plain list or fragments. It then queries the table once per address in parallel inside a
 * cache read bracket, sorts the hits by weighting and keeps the first hit per dossier before
 * asking the dossier cache for the full dossiers. A static list of own mail domains, loaded once
 * from configuration, removes the organisation's own addresses from DTO-based searches. The
 * constructor refuses to build an instance until the cache table exists.
 */
using System.Collections.Concurrent;
using System.Data;
using Microsoft.Extensions.Configuration;
using NLog;
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Api.Interfaces;
using Valrarix.Components.DataAccess;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using Valrarix.DataTransfer.Enums;
using Valrarix.DataTransfer.Models;
using Valrarix.DataTransfer.Models.DTOs;
using Valrarix.GlobalConstants;

namespace Valrarix.Api.Aktenfinder.SearchDossierByMail;

internal class SearchDossierByMailAddressClient : ISearchDossierByMailAddresses
{
    /// <summary>
    /// Domain suffixes filled once by the static constructor; the list stays empty if the
    /// configuration is missing or cannot be read, which turns own-address filtering off.
    /// </summary>
    private static readonly List<string> OwnDomains = [];

    static SearchDossierByMailAddressClient()
    {
        try
        {
            // Reads the children of the MailDomains section from appsettings.json in the working
            // directory; children with a null value are skipped.
            var configuration = new ConfigurationBuilder().AddJsonFile("appsettings.json").Build().GetSection("MailDomains");
            foreach (var item in configuration.GetChildren())
            {
                if (item.Value != null)
                {
                    OwnDomains.Add(item.Value);
                }
            }
        }
        catch (Exception e)
        {
            // The failure is only logged so the type still initializes; an exception escaping a
            // static constructor would make every later use of the class throw
            // TypeInitializationException.
            DI.Resolve<ILogger>().Error(e, "Error reading MailDomains");
        }
    }

    /// <summary>
    /// Fails fast with InvalidOperationException when the cache table has not been created yet, so
    /// no search runs against a missing table.
    /// </summary>
    public SearchDossierByMailAddressClient()
    {
        using (var dataAccess = DI.Resolve<IRagDataAccess>())
        {
            using (var dbConnection = dataAccess.GetNexusDbConnection(RagProduct.Aktenfinder, RagDbAliasType.MemoryShared))
            {
                if (!dbConnection.TableExists(SearchDossierByMailAdressConsts.SearchByEmailTableName))
                {
                    DI.Resolve<ILogger>().Log(LogLevel.Error, "Cache Table does not exist.");
                    throw new InvalidOperationException("SearchDossierByMailAddressClient: Cache Table does not exist. Cache initialized?");
                }
            }
        }
    }

    public List<Dossier> SearchDossiersForAddresses(Valrarix.Aktenfinder.Tools.Models.User user, ProposeDto dto)
    {
        return GetDossiersForMailAddresses(user, ExtractMailAddressesFromProposeDto(dto), dto);
    }

    /// <summary>
    /// Shared exact-match path. Returns an empty list when the user has no accessible dossier types
    /// or nothing matched; dto is null for plain address-list searches, which skips the CC/BCC
    /// down-weighting.
    /// </summary>
    private static List<Dossier> GetDossiersForMailAddresses(Valrarix.Aktenfinder.Tools.Models.User? user, IEnumerable<string> mailAddresses, ProposeDto dto = null)
    {
        var result = new List<Dossier>();
        if (DossierUserRightsHelper.GetAccessibleDossierTypes(user).Any())
        {
            var cacheItemsForDto = GetCacheItemsForMailAdresses(user, mailAddresses);
            if (cacheItemsForDto.Any())
            {
                if (cacheItemsForDto.Count > 1)
                {
                    if (dto != null)
                    {
                        // CC and BCC addresses get a lower weighting.
                        AdjustCacheHitWeightings(dto, cacheItemsForDto);
                    }
                    // Sorts highest weighting first, so the de-duplication below keeps each
                    // dossier's strongest hit; a single hit needs no sort.
                    cacheItemsForDto = [.. cacheItemsForDto.OrderByDescending(x => x.Weighting)];
                }
                result.AddRange(GetUniqueDossierListFromCacheHits(cacheItemsForDto));
            }
        }
        return result;
    }

    /// <summary>
    /// Compares normalized CC/BCC addresses with the stored MailAddress, which the exact-match
    /// query only returns when it equals the trimmed, upper-cased search address. Example: a Normal
    /// hit for a CC address drops one enum step, while a hit already at Low stays Low.
    /// </summary>
    private static void AdjustCacheHitWeightings(ProposeDto dto, List<SearchDossierByMailItem> cacheItemsForDto)
    {
        List<string> addressesToAdjust = [];
        addressesToAdjust.AddRange(NormalizeAddresses(dto.CCAddresses));
        addressesToAdjust.AddRange(NormalizeAddresses(dto.BCCAddresses));
        foreach (var cacheItem in cacheItemsForDto)
        {
            if (addressesToAdjust.Contains(cacheItem.MailAddress))
            {
                if (cacheItem.Weighting != RelationWeighting.Low)
                {
                    // weighting is a value object and we cannot change the type of enum value name! (E.g. from Normal to Low).
                    cacheItem.Weighting = cacheItem.Weighting - 1;
                }
            }
        }
    }

    /// <summary>
    /// Keeps the first item for each dossier id and type pair; because the input is sorted by
    /// weighting, that is the best-weighted hit. Example: hits for one dossier with Normal and Low
    /// keep only the Normal one.
    /// </summary>
    private static IEnumerable<Dossier> GetUniqueDossierListFromCacheHits(List<SearchDossierByMailItem> cacheItemsForDto)
    {
        HashSet<string> set = [];
        List<SearchDossierByMailItem> newList = [];
        foreach (SearchDossierByMailItem searchDossierByMailItem in cacheItemsForDto)
        {
            // The type is part of the key, so equal ids of different dossier types stay separate.
            string dossierId = searchDossierByMailItem.DossierId.ToString() + searchDossierByMailItem.DossierType.ToString();
            if (!set.Contains(dossierId))
            {
                newList.Add(searchDossierByMailItem);
                set.Add(dossierId);
            }
        }
        IDossierCache dossierCache = DI.Resolve<IDossierCache>();

        return dossierCache.GetDossiersForMailCacheHits(newList);
    }

    private static List<SearchDossierByMailItem> GetCacheItemsForMailAdresses(Valrarix.Aktenfinder.Tools.Models.User user, IEnumerable<string> mailAddresses)
    {
        // A thread-safe bag because the workers add to it concurrently; its enumeration order is
        // not defined, which is why callers sort the result.
        var cacheHits = new ConcurrentBag<SearchDossierByMailItem>();
        var cacheAdmin = DI.Resolve<ISearchDossierByMailAddressCacheAdmin>();
        // BeginRead and EndRead bracket the whole parallel query; the finally releases the read
        // even when a worker throws, in which case Parallel.ForEach raises an AggregateException.
        cacheAdmin.BeginRead();
        try
        {
            Parallel.ForEach(mailAddresses, address =>
            {
                GatherCachItemsForAddress(user, address, ref cacheHits);
            });
        }
        finally
        {
            cacheAdmin.EndRead();
        }
        return [.. cacheHits];
    }

    /// <summary>
    /// Inbound mails use the CC addresses plus the sender; other directions use CC, To and BCC, so
    /// the To recipients of an inbound mail are not searched.
    /// </summary>
    private static List<string> ExtractMailAddressesFromProposeDto(ProposeDto dto)
    {
        var mailAdresses = new List<string?>();
        if (dto.CCAddresses != null)
        {
            mailAdresses.AddRange(dto.CCAddresses);
        }

        if (dto.Direction == MailDirection.Inbound)
        {
            mailAdresses.Add(dto.SenderAddress);
        }
        else
        {
            if (dto.ToRecipientAddresses != null)
            {
                mailAdresses.AddRange(dto.ToRecipientAddresses);
            }
            if (dto.BCCAddresses != null)
            {
                mailAdresses.AddRange(dto.BCCAddresses);
            }
        }

        // Null entries from the DTO lists or sender are removed here.
        return DeleteOwnMailAddresses(mailAdresses.OfType<string>().ToList());
    }

    /// <summary>
    /// Drops every address that ends with any configured own domain, compared case-insensitively.
    /// With no addresses or no configured domains the input list is returned unchanged; on an
    /// exception the error is logged and the unfiltered list is returned.
    /// </summary>
    private static List<string> DeleteOwnMailAddresses(List<string> addresses)
    {
        try
        {
            if (addresses.Any() && OwnDomains.Any())
            {
                var ergebnis = new List<string>();
                foreach (var address in addresses)
                {
                    // True means the address is not an own domain and is kept.
                    var keepAddress = true;
                    foreach (var ownDomain in OwnDomains)
                    {
                        if (address.EndsWith(ownDomain, StringComparison.OrdinalIgnoreCase))
                        {
                            keepAddress = false;
                            break;
                        }
                    }

                    if (keepAddress)
                    {
                        ergebnis.Add(address);
                    }
                }
                return ergebnis;
            }
            else
            {
                return addresses;
            }
        }
        catch (Exception ex)
        {
            DI.Resolve<ILogger>().Error(ex);
            return addresses;
        }
    }

    /// <summary>
    /// Runs on a worker thread for one address, with its own connection and snapshot transaction,
    /// so each read sees a consistent state of the table.
    /// </summary>
    private static void GatherCachItemsForAddress(Valrarix.Aktenfinder.Tools.Models.User? user, string address, ref ConcurrentBag<SearchDossierByMailItem> cacheHits)
    {
        var accessibleDossierTypes = DossierUserRightsHelper.GetAccessibleDossierTypes(user);
        if (accessibleDossierTypes.Any())
        {
            using (var dataAccess = DI.Resolve<IRagDataAccess>())
            {
                using (var dbConnection = dataAccess.GetNexusDbConnection(RagProduct.Aktenfinder, RagDbAliasType.MemoryShared))
                {
                    using (var tc = dbConnection.BeginTransaction(IsolationLevel.Snapshot))
                    {
                        // The address is trimmed and upper-cased before the equality test, e.g. "
                        // a@b " is searched as "A@B".
                        using (var dt = dbConnection.LoadDataTable(GetSqlStatementForUserExactMatch(accessibleDossierTypes), [new RagRequestParam("MailAddress", address.Trim().ToUpper())], tc))
                        {
                            AddDataTableToResultSet(dt, ref cacheHits);
                        };
                    }
                }
            }
        }
    }

    /// <summary>
    /// Dossier types are inlined as their integer values, e.g. types 1 and 3 give "DossierType in
    /// (1,3)"; both callers check that the set is non-empty first, so the list is never empty.
    /// </summary>
    private static string GetSqlStatementForUserExactMatch(HashSet<DossierType> accessibleDossierTypes)
    {
        return $"Select * from {SearchDossierByMailAdressConsts.SearchByEmailTableName} where MailAddress = :MailAddress" +
               $" and DossierType in ({string.Join(",", accessibleDossierTypes.Select(x => (int)x).ToArray())})";
    }

    /// <summary>
    /// Same statement as the exact match but with LIKE; only the fragment search uses it.
    /// </summary>
    private static string GetSqlStatementForUserApproximateMatch(HashSet<DossierType> accessibleDossierTypes)
    {
        return $"Select * from {SearchDossierByMailAdressConsts.SearchByEmailTableName} where MailAddress like :MailAddress" +
               $" and DossierType in ({string.Join(",", accessibleDossierTypes.Select(x => (int)x).ToArray())})";
    }

    /// <summary>
    /// Columns are cast directly, so a NULL or differently typed value raises InvalidCastException.
    /// </summary>
    private static void AddDataTableToResultSet(DataTable dt, ref ConcurrentBag<SearchDossierByMailItem> cacheHits)
    {
        foreach (DataRow row in dt.Rows)
        {
            cacheHits.Add(new SearchDossierByMailItem((Guid)row["Id"], (DossierType)row["DossierType"],
                (Guid)row["DossierId"], (string)row["MailAddress"], (DossierMailTableLinkType)row["LinkType"],
                (RelationWeighting)row["Weighting"]));
        }
    }

    /// <summary>
    /// Plain address list: with no DTO there is no CC/BCC down-weighting and no own-domain
    /// filtering.
    /// </summary>
    public List<Dossier> SearchDossiersForAddresses(Valrarix.Aktenfinder.Tools.Models.User user, IEnumerable<string> addressList)
    {
        return GetDossiersForMailAddresses(user, addressList);
    }

    /// <summary>
    /// Follows the exact path's flow but with substring matching and without any weighting
    /// adjustment.
    /// </summary>
    public List<Dossier> SearchDossiersForAddressFragments(Valrarix.Aktenfinder.Tools.Models.User user, IEnumerable<string> addressFragmentList)
    {
        var result = new List<Dossier>();
        if (DossierUserRightsHelper.GetAccessibleDossierTypes(user).Any())
        {
            var cacheItemsForDto = GetCacheItemsForMailAdressesQuery(user, addressFragmentList);
            if (cacheItemsForDto.Any())
            {
                if (cacheItemsForDto.Count > 1)
                {
                    cacheItemsForDto = [.. cacheItemsForDto.OrderByDescending(x => x.Weighting)];
                }
                result.AddRange(GetUniqueDossierListFromCacheHits(cacheItemsForDto));
            }
        }
        return result;
    }

    private static List<SearchDossierByMailItem> GetCacheItemsForMailAdressesQuery(Valrarix.Aktenfinder.Tools.Models.User user, IEnumerable<string> mailAddresses)
    {
        var cacheHits = new ConcurrentBag<SearchDossierByMailItem>();
        var cacheAdmin = DI.Resolve<ISearchDossierByMailAddressCacheAdmin>();
        cacheAdmin.BeginRead();
        try
        {
            Parallel.ForEach(mailAddresses, address =>
            {
                GatherCachItemsForAddressQuery(user, address, ref cacheHits);
            });
        }
        finally
        {
            cacheAdmin.EndRead();
        }
        return [.. cacheHits];
    }

    private static void GatherCachItemsForAddressQuery(Valrarix.Aktenfinder.Tools.Models.User user, string address, ref ConcurrentBag<SearchDossierByMailItem> cacheHits)
    {
        var accessibleDossierTypes = DossierUserRightsHelper.GetAccessibleDossierTypes(user);
        if (accessibleDossierTypes.Any())
        {
            using (var dataAccess = DI.Resolve<IRagDataAccess>())
            {
                using (var dbConnection = dataAccess.GetNexusDbConnection(RagProduct.Aktenfinder, RagDbAliasType.MemoryShared))
                {
                    using (var tc = dbConnection.BeginTransaction(IsolationLevel.Snapshot))
                    {
                        // Wraps the trimmed, upper-cased fragment in % wildcards, e.g. " abc "
                        // becomes "%ABC%", so it matches anywhere in the address.
                        using (var dt = dbConnection.LoadDataTable(GetSqlStatementForUserApproximateMatch(accessibleDossierTypes), [new RagRequestParam("MailAddress", "%" + address.Trim().ToUpper() + "%")], tc))
                        {
                            AddDataTableToResultSet(dt, ref cacheHits);
                        };
                    }
                }
            }
        }
    }

    /// <summary>
    /// A null list yields an empty sequence; null entries are skipped and the rest trimmed and
    /// upper-cased so they compare with addresses returned by the exact query.
    /// </summary>
    internal static IEnumerable<string> NormalizeAddresses(IEnumerable<string>? list)
    {
        if (list == null)
        {
            return [];
        }
        else
        {
            return list.Where(x => x != null).Select(x => x.Trim().ToUpper()).ToList();
        }
    }
}
