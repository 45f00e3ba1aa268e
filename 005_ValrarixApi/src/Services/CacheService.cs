/*
 * Loads a set of in-memory caches from NexusDB and then keeps them in step with the database in a
 * background loop. Until loading succeeds, it retries whenever NexusDbService reports a
 * connection. After that, each refresh interval it purges the user token cache and refreshes the
 * caches, then refreshes the mailbox helper. The cache refresh is either a full reload, at most
 * once a day during the 03 hour, or an incremental pass over changes since the last check time.
 * The incremental window lives in the static _lastCacheCheckTime, which initialization seeds and
 * each incremental pass advances.
 */
using System.Diagnostics;
using System.Globalization;
using System.Runtime;
using Valrarix.Api;
using Valrarix.Api.Caches;
using Valrarix.Components.DataAccess;
using Valrarix.Api.Helpers;
using Valrarix.Api.Models.Mails;
using Valrarix.Api.Util;
using Valrarix.Api.Aktenfinder.SearchDossierByMail;
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Api.Interfaces;
using Valrarix.Api.Types;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using Valrarix.DataTransfer.Enums;
using Valrarix.DataTransfer.Models;
using Valrarix.Aktenfinder.Tools;

namespace Valrarix.Api.Services;

public class CacheService : BackgroundService
{
    /// <summary>
    /// Set only in TryInitializeCache, and nothing in this class sets it back to false; once it is
    /// true, ExecuteAsync stops retrying initialization and switches to periodic refreshing.
    /// </summary>
    public static bool CacheIsInitialized;
    /// <summary>
    /// Read once when the type is initialized; it turns on the Info and Error messages written
    /// around each refresh pass.
    /// </summary>
    private static readonly bool AdvancedCacheLogging = AppSettingsReader.GetBoolValue("Caches:AdvancedLogging");
    /// <summary>
    /// Read once; it chooses between the concurrent and the sequential update path at the end of
    /// UpdateChangedDossiers.
    /// </summary>
    private static readonly bool ParallelCacheDossierUpdate =
        AppSettingsReader.GetBoolValue("Caches:ParallelCacheDossierUpdate");

    /// <summary>
    /// Lower bound of the next incremental change query. It is seeded with the time initialization
    /// started and moved to the pass's current time after each successful incremental refresh; a
    /// forced refresh leaves it unchanged.
    /// </summary>
    private static DateTime _lastCacheCheckTime;

    /// <inheritdoc />
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // While the cache is not initialized, this NexusDB interval separates connection checks;
        // after the first initialization attempt made with a connection, it is replaced by the
        // caches interval.
        var refreshInterval = TimeSpan.FromSeconds(
            AppSettingsReader.GetIntValue("Caches:RefreshIntervalNexusDbSec"));
        // Time of the last forced full reload; the initialization attempt also counts as one, so
        // the daily forced refresh cannot come within 23 hours of loading.
        var lastForcedRefresh = DateTime.Now;

        while (!stoppingToken.IsCancellationRequested)
            try
            {
                if (!CacheIsInitialized)
                {
                    // retry initializing the cache until it is initialized
                    if (NexusDbService.HasNexusDbConnection)
                    {
                        lastForcedRefresh = DateTime.Now;
                        var initStartTime = lastForcedRefresh;
                        // When this attempt leaves CacheIsInitialized false, the continue below
                        // returns to the top of the loop and, if the connection is still there, a
                        // new attempt starts without waiting.
                        await TryInitializeCache();
                        if (CacheIsInitialized)
                        {
                            // The first incremental window starts when initialization began.
                            // Changes made while the caches were loading fall inside this window.
                            _lastCacheCheckTime = initStartTime;
                            DI.Resolve<ILogger>().Info("[OK] Cache is initialized.");
                        }
                        else
                        {
                            DI.Resolve<ILogger>().Warn("Cache initialization failed. Retrying...");
                        }

                        refreshInterval =
                            TimeSpan.FromSeconds(AppSettingsReader.GetIntValue("Caches:RefreshIntervalCachesSec"));
                    }
                    else
                    {
                        // No connection yet, so wait one interval before checking again.
                        await Task.Delay(refreshInterval, stoppingToken);
                    }

                    continue;
                }

                // refresh caches
                await Task.Delay(refreshInterval, stoppingToken);
                if (AdvancedCacheLogging)
                {
                    DI.Resolve<ILogger>().Info("Refreshing caches...");
                }

                // The delay above may end at shutdown or after the connection dropped, so both are
                // checked again before the caches are touched.
                if (!stoppingToken.IsCancellationRequested && NexusDbService.HasNexusDbConnection)
                {
                    // Force refresh cache between 03:00 and 03:59
                    var forceRefresh =
                        DateTime.Now.ToString("HH", CultureInfo.CurrentCulture) == "03" && // Between 03:00 and 03:59
                        DateTime.Now.Subtract(lastForcedRefresh).TotalHours >= 23; // Only once in a day

                    // The hour test matches any local time from 03:00 to 03:59, and the 23-hour
                    // gap allows at most one forced reload per day. Example: forced at 03:10, a
                    // pass at 03:40 is 0.5 h later, so it stays incremental; the next day at 03:05
                    // the gap is about 23.9 h, so it is forced again.
                    if (forceRefresh)
                    {
                        lastForcedRefresh = DateTime.Now;
                    }

                    if (AdvancedCacheLogging)
                    {
                        DI.Resolve<ILogger>().Info(
                            $"Force refresh: {forceRefresh}, last refresh: {_lastCacheCheckTime}, last force refresh: {lastForcedRefresh}");
                    }

                    // The synchronous cache work runs on a thread-pool thread in this order: token
                    // purge, cache refresh, then mailbox refresh.
                    await Task.Run(() =>
                    {
                        DI.Resolve<IUserTokenCache>().Purge();
                        // RefreshCaches catches and logs its own exceptions, so a failed refresh
                        // does not stop the mailbox refresh that follows.
                        RefreshCaches(forceRefresh);
                        var mailboxHelper = new MailboxHelper();
                        mailboxHelper.Refresh();
                    }, stoppingToken);
                    if (AdvancedCacheLogging)
                    {
                        DI.Resolve<ILogger>().Info("[OK] Finished refreshing caches.");
                    }
                }
                else
                {
                    if (AdvancedCacheLogging)
                    {
                        DI.Resolve<ILogger>().Error("Refreshing caches failed. No connection to NexusDB.");
                    }
                }

                // Requests a generation 2 collection in Optimized mode, which lets the runtime
                // decide whether collecting now is worthwhile.
                GC.Collect(2, GCCollectionMode.Optimized);
            }
            catch (Exception exc)
            {
                // The exception message is adjusted before logging, and the loop then waits one
                // interval before trying again.
                exc.FixNexusAdoMsg();
                DI.Resolve<ILogger>().Warn(exc);
                await Task.Delay(refreshInterval, stoppingToken);
            }
    }
    
    /// <summary>
    /// Starts the independent cache loads concurrently and then loads the caches that must follow
    /// others. It waits for everything and finally records whether the listed loads all completed
    /// successfully. If a listed task faults, awaiting WhenAll rethrows, so the flag and the timing
    /// log are skipped and the exception reaches the catch in ExecuteAsync.
    /// </summary>
    private static async Task TryInitializeCache()
    {
        // Measures the whole initialization, including the waits for dependent caches.
        var sw = Stopwatch.StartNew();

        // init caches that are primarily used for email import
        var renameTermsCache = new Task(() => DI.Resolve<IRenameTermsCacheAdmin>().Init());
        // Each task is created cold with new Task and does nothing until Start is called in the
        // loop below.
        var mailCache = new Task(() => DI.Resolve<IMailCacheAdmin>().Init());
        var mailImportInfoCache = new Task(() => DI.Resolve<IMailImportInfoCacheAdmin>().Init());
        var mailImportHistoryCache = new Task(() => DI.Resolve<IMailImportHistoryCacheAdmin>().Init());
        var dossierClerkCache = new Task(() => DI.Resolve<IDossierClerkCacheAdmin>().Init());
        var mailDossierSearchCache = new Task(() => DI.Resolve<ISearchDossierByMailAddressCacheAdmin>().Init());
        var dossierCache = new Task(() => DI.Resolve<IDossierCacheAdmin>().Init());
        var dossierRegisterNodeCache = new Task(() => DI.Resolve<IDossierRegisterNodeCacheAdmin>().Init());
        var wmSafeGuardAccessRightCache = new Task(() => DI.Resolve<IWmSafeGuardAccessRightCacheAdmin>().Init());
        var wmSafeGuardAccessConnectionsCache = new Task(() => DI.Resolve<IWmSafeGuardMasterAccessCacheAdmin>().Init());
        var externalReferenceNumberCache = new Task(() => DI.Resolve<IExternalReferenceNumberCacheAdmin>().Init());
        // historiePlusCache and notaryPrefixCache are not in this list, so they take no part in
        // the success check below.
        IEnumerable<Task> tasks = new List<Task>
        {
            renameTermsCache,
            mailCache,
            mailImportInfoCache,
            mailImportHistoryCache,
            dossierClerkCache,
            mailDossierSearchCache,
            dossierCache,
            dossierRegisterNodeCache,
            wmSafeGuardAccessRightCache,
            wmSafeGuardAccessConnectionsCache,
            externalReferenceNumberCache
        };

        // run tasks
        foreach (var task in tasks)
        {
            task.Start();
        }

        // After MailImportInfoCache is initialized, initialize HistoriePlusCache
        var historiePlusCache = new Task(() => DI.Resolve<IHistoriePlusCacheAdmin>().Init());
        // Polls once per second for the mail import info load. IsCompleted is also true when that
        // task faulted or was canceled, so the wait ends in those cases too.
        while (!mailImportInfoCache.IsCompleted) // check every second if MailImportInfoCache is completed
        {
            await Task.Delay(1000);
        }
        historiePlusCache.Start();
        // Blocks until the HistoriePlus load finishes; a fault in it surfaces as an
        // AggregateException thrown from Wait.
        historiePlusCache.Wait();

        // The notary prefix cache is loaded only with a notary dossier license, and only after
        // HistoriePlus.
        if (DI.Resolve<ILicenseInfo>().LicensedWinMacsNotaryDossiers)
        {
            var notaryPrefixCache = new Task(NotaryPrefixCache.Init);
            notaryPrefixCache.Start();
            notaryPrefixCache.Wait();
            DI.Resolve<ILogger>().Log(LogLevel.Info, $"NotaryPrefixCache Initialized. Items in cache: {NotaryPrefixCache.GetCount()}");
        }

        // wait for all tasks to complete
        await Task.WhenAll(tasks);
        // Reached only when WhenAll completed without throwing; the fold stays true only if every
        // listed task completed successfully.
        CacheIsInitialized =
            tasks.Aggregate(true, (current, task) => current && task.IsCompletedSuccessfully);
        sw.Stop();
        CacheLoggingHelper.LogAllCachesInit(sw.ElapsedMilliseconds);
    }

    /// <summary>
    /// Get a list of all changes within time frame
    /// Sync local Cache content with database
    /// </summary>
    private static void RefreshCaches(bool forceRefresh)
    {
        try
        {
            // The forced path fully reloads the seven listed caches in parallel. The incremental
            // path covers the same seven caches through the methods below. The mail-import,
            // rename-terms, HistoriePlus and notary prefix caches are refreshed by neither path.
            if (forceRefresh)
            {
                // Force refresh of all caches (ignoring overlaps, repetitions, etc.)
                Parallel.Invoke(() => DI.Resolve<IDossierClerkCacheAdmin>().RefreshCache(),
                    () => DI.Resolve<IDossierCacheAdmin>().RefreshCache(),
                    () => DI.Resolve<ISearchDossierByMailAddressCacheAdmin>().RefreshCache(),
                    () => DI.Resolve<IDossierRegisterNodeCacheAdmin>().RefreshCache(),
                    () => DI.Resolve<IWmSafeGuardAccessRightCacheAdmin>().RefreshCache(),
                    () => DI.Resolve<IWmSafeGuardMasterAccessCacheAdmin>().RefreshCache(),
                    () => DI.Resolve<IExternalReferenceNumberCacheAdmin>().RefreshCache());
            }
            else
            {
                // Both updates use the same window. Its upper bound becomes the next lower bound
                // only after both finish, so an exception leaves the old bound and the next pass
                // queries the whole span again. Example: last check 10:00, now 10:05, so the query
                // covers 10:00 to 10:05 and the next pass starts at 10:05.
                var lastCacheCheckTime = _lastCacheCheckTime;
                var currentTime = DateTime.Now;

                UpdateChangedExternalReferenceNumbers(lastCacheCheckTime, currentTime);
                UpdateChangedDossiers(lastCacheCheckTime, currentTime);

                _lastCacheCheckTime = currentTime;
            }
        }
        catch (Exception e)
        {
            // The error is logged and swallowed, so the caller's loop keeps running.
            e.FixNexusAdoMsg();
            DI.Resolve<ILogger>().Error(e);
        }
    }

    /// <summary>
    /// Update the external reference numbers in the cache that have been changed within a time frame
    /// </summary>
    /// <param name="lastCacheCheckTime"></param>
    /// <param name="currentTime"></param>
    private static void UpdateChangedExternalReferenceNumbers(DateTime lastCacheCheckTime, DateTime currentTime)
    {
        var changedExternalReferenceNumbers = DI.Resolve<IExternalReferenceNumberCacheAdmin>()
            .GetChangedExternalReferenceNumbersWithinTimeFrame(lastCacheCheckTime, currentTime);

        // Applies each change one at a time; an empty result leaves the cache unchanged.
        foreach (var externalReferenceNumber in changedExternalReferenceNumbers)
        {
            DI.Resolve<IExternalReferenceNumberCacheAdmin>().UpdateExternalReferenceNumber(externalReferenceNumber);
        }
    }

    /// <summary>
    /// Update the dossiers in the cache that have been changed within a time frame 
    /// or moved to a archive that you're not licensed for anymore
    /// </summary>
    private static void UpdateChangedDossiers(DateTime lastCacheCheckTime, DateTime currentTime)
    {
        // The data access object is disposed when the method returns.
        using var rag = DI.Resolve<IRagDataAccess>();
        var licenseInfo = DI.Resolve<ILicenseInfo>();

        // Lawyer and notary dossiers both require the WinMacs context, and insolvency dossiers
        // require the InsoMacs context; each flag also needs the matching license and limits the
        // change queries below.
        var hasLawyerContext = rag.ContextExists(RagProduct.WinMacs);
        var checkLawyerDossiers = hasLawyerContext && licenseInfo.LicensedWinMacsLawyerDossiers;
        var checkNotaryDossiers = hasLawyerContext && licenseInfo.LicensedWinMacsNotaryDossiers;
        var checkInsolvencyDossiers = rag.ContextExists(RagProduct.InsoMacs) && licenseInfo.LicensedInsoMacs;

        // These are assigned only inside the parallel lambdas. Parallel.Invoke returns after all
        // six actions finish and throws AggregateException if any failed, so the code below runs
        // only when all of them succeeded.
        IEnumerable<ChangedDossierInfo>? changedDossiers = null;
        IEnumerable<ChangedDossierInfo>? changedDossierRegisterNodes = null;
        IEnumerable<ChangedDossierInfo>? changedDossierMailAddresses = null;

        // Gather updated information in parallel from NexusDb
        Parallel.Invoke(
            () => changedDossiers = DI.Resolve<IDossierCacheAdmin>()
                .GetChangedDossiersWithinTimeFrame(lastCacheCheckTime, currentTime, checkLawyerDossiers,
                    checkNotaryDossiers, checkInsolvencyDossiers),
            () => changedDossierMailAddresses = DI.Resolve<ISearchDossierByMailAddressCacheAdmin>()
                .GetChangedDossiersWithinTimeFrame(lastCacheCheckTime, currentTime, checkLawyerDossiers,
                    checkNotaryDossiers, checkInsolvencyDossiers),
            () => changedDossierRegisterNodes = DI.Resolve<IDossierRegisterNodeCacheAdmin>()
                .GetChangedDossiersWithinTimeFrame(lastCacheCheckTime, currentTime, checkLawyerDossiers,
                    checkNotaryDossiers, checkInsolvencyDossiers),
            () => DI.Resolve<IWmSafeGuardAccessRightCacheAdmin>()
                .RefreshChangedItemsWithinTimeFrame(lastCacheCheckTime, currentTime),
            () => DI.Resolve<IWmSafeGuardMasterAccessCacheAdmin>()
                .RefreshChangedItemsWithinTimeFrame(lastCacheCheckTime, currentTime),
            () => DI.Resolve<IDossierClerkCacheAdmin>()
                .RefreshChangedItemsWithinTimeFrame(lastCacheCheckTime, currentTime));

        // The sets merge changes per target cache; entries that are equal under
        // ChangedDossierInfo's equality are applied only once.
        var unifiedChangedDossierRegisterNodes = new HashSet<ChangedDossierInfo>();
        var unifiedchangedDossierMailAddresses = new HashSet<ChangedDossierInfo>();

        // update local caches parallel
        if (changedDossiers != null)
        {
            // Every dossier change also goes to the mail-address cache, but only deletions go to
            // the register node cache. Example: a DELETE is added to both sets, while any other
            // operation is added only to the mail-address set.
            foreach (var changedDossierInfo in changedDossiers)
            {
                unifiedchangedDossierMailAddresses.Add(changedDossierInfo);
                if (changedDossierInfo.Operation == CacheUpdateOperation.DELETE)
                {
                    unifiedChangedDossierRegisterNodes.Add(changedDossierInfo);
                }
            }
        }

        if (changedDossierRegisterNodes != null)
        {
            foreach (var changedDossierRegisterNodeInfo in changedDossierRegisterNodes)
            {
                unifiedChangedDossierRegisterNodes.Add(changedDossierRegisterNodeInfo);
            }
        }

        if (changedDossierMailAddresses != null)
        {
            foreach (var changedDossierMailInfo in changedDossierMailAddresses)
            {
                unifiedchangedDossierMailAddresses.Add(changedDossierMailInfo);
            }
        }

        // The three caches are updated side by side, and within each cache Parallel.ForEach
        // applies the changes in no fixed order.
        if (ParallelCacheDossierUpdate)
        {
            Parallel.Invoke(
                () =>
                {
                    if (changedDossiers != null)
                    {
                        Parallel.ForEach(changedDossiers,
                            changedDossierInfo => DI.Resolve<IDossierCacheAdmin>().UpdateDossier(changedDossierInfo));
                    }
                },
                () =>
                {
                    Parallel.ForEach(unifiedchangedDossierMailAddresses,
                        changedDossierMailInfo =>
                            DI.Resolve<ISearchDossierByMailAddressCacheAdmin>().UpdateDossier(changedDossierMailInfo));
                },
                () =>
                {
                    Parallel.ForEach(unifiedChangedDossierRegisterNodes,
                        changedDossierRegisterNodeInfo =>
                            DI.Resolve<IDossierRegisterNodeCacheAdmin>().UpdateDossier(changedDossierRegisterNodeInfo));
                });
        }
        else // Just in case update without parallelization is wanted
        {
            // Same three updates as the parallel path, run one after another: dossier cache, then
            // mail addresses, then register nodes.
            if (changedDossiers != null)
            {
                foreach (var changedDossierInfo in changedDossiers)
                {
                    DI.Resolve<IDossierCacheAdmin>().UpdateDossier(changedDossierInfo);
                }
            }

            foreach (var changedDossierMailInfo in unifiedchangedDossierMailAddresses)
            {
                DI.Resolve<ISearchDossierByMailAddressCacheAdmin>().UpdateDossier(changedDossierMailInfo);
            }

            foreach (var changedDossierRegisterNodeInfo in unifiedChangedDossierRegisterNodes)
            {
                DI.Resolve<IDossierRegisterNodeCacheAdmin>().UpdateDossier(changedDossierRegisterNodeInfo);
            }
        }
    }
}
