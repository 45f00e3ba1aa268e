/*
 * Keeps the latest authentication token for each user, split into one pool per valid application
 * context, and answers whether a pool has room for another user. SetUserToken turns the token into
 * a user, picks that user's pool by its license context, and creates or updates the user's entry.
 * GetTokenEntryForUser reads that entry back, and HasLicensePoolReachedLimit counts the pool's
 * entries. The pools are static, so every instance shares them, and each pool dictionary is locked
 * while it is in use. Purge drops entries whose LastTouch is older than MaxTokenUntouchedMinutes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Valrarix.Api.Authentification;
using Valrarix.Api.Interfaces;
using Valrarix.Api.Types;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using Valrarix.GlobalConstants;

namespace Valrarix.Api.Caches;

internal class UserTokenCache : IUserTokenCache
{
    /// <summary>
    /// Purge removes an entry only when its LastTouch lies strictly more than this many minutes
    /// back: an entry touched 16 minutes ago is removed, and one touched exactly 15 minutes ago
    /// stays.
    /// </summary>
    private const int MaxTokenUntouchedMinutes = 15;

    // Required to partition the cache by application context - each context has its own user token cache
    private static readonly Dictionary<ApplicationContext, Dictionary<Guid, UserTokenCacheEntry>> UserTokenPools;

    static UserTokenCache()
    {
        // The outer dictionary is filled only here and never changed afterwards, which is why it
        // is read without a lock while each inner pool is locked.
        UserTokenPools = new Dictionary<ApplicationContext, Dictionary<Guid, UserTokenCacheEntry>>();
        foreach (var applicationContext in ValidApplicationContexts.Items)
        {
            UserTokenPools.Add(applicationContext, new Dictionary<Guid, UserTokenCacheEntry>());
        }
    }

    public UserTokenCacheEntry SetUserToken(string token)
    {
        var user = AuthenticationTokenValidator.ConvertTokenToUser(token);
        var userTokenDict = GetUserTokenDictForPool(user);

        lock (userTokenDict)
        {
            // A user has at most one entry per pool; a repeat call updates that same object in
            // place, so callers still holding the returned entry see the new token.
            if (!userTokenDict.TryGetValue(user.Id, out var entry))
            {
                entry = new UserTokenCacheEntry(token);
                userTokenDict.Add(user.Id, entry);
            }
            else
            {
                entry.LastCheck = DateTime.Now;
                entry.Token = token;
            }

            return entry;
        }
    }

    private static Dictionary<Guid, UserTokenCacheEntry> GetUserTokenDictForPool(User user)
    {
        // A license context outside ValidApplicationContexts has no pool, and the call ends in an
        // ArgumentException.
        if (!UserTokenPools.TryGetValue(user.LicenseContext, out var userTokenDict))
        {
            throw new ArgumentException("VendorId / ApplicationId invalid");
        }

        return userTokenDict;
    }

    public UserTokenCacheEntry GetTokenEntryForUser(User user)
    {
        var userTokenDict = GetUserTokenDictForPool(user);
        lock (userTokenDict)
        {
            userTokenDict.TryGetValue(user.Id, out var entry);
            return entry;
        }
    }

    public bool HasLicensePoolReachedLimit(ApplicationContext pool, int maxLicenses, User user)
    {
        Dictionary<Guid, UserTokenCacheEntry> userTokenDict;
        try
        {
            userTokenDict = GetUserTokenDictForPool(user);
        }
        catch (Exception ex)
        {
            // An unknown pool is logged and reported as full, so the request is refused instead of
            // throwing.
            DI.Resolve<NLog.ILogger>().Warn(ex, "Invalid license pool request");
            return true;
        }

        lock (userTokenDict)
        {
            // The caller's own entry is not counted. With maxLicenses 5 and 6 entries that include
            // the user, 5 > 5 is false; with 6 entries that do not include the user, the result is
            // true.
            var numberOfEntries = userTokenDict.Count;
            if (userTokenDict.ContainsKey(user.Id))
            {
                numberOfEntries--;
            }

            return numberOfEntries > maxLicenses;
        }
    }

    public void Purge()
    {
        // Pools are purged in parallel, each under its own lock.
        Parallel.ForEach(UserTokenPools.Values, userTokenDict =>
        {
            var userIdsForRemove = new List<Guid>();

            var currentTime = DateTime.Now;
            lock (userTokenDict)
            {
                // Ids are collected in full before anything is removed, because removing from the
                // dictionary while enumerating its Keys would throw.
                userIdsForRemove.AddRange(userTokenDict.Keys
                    .Select(userId => new { userId, entry = userTokenDict[userId] })
                    .Select(a => new { a, untouchedTime = currentTime - a.entry.LastTouch })
                    .Where(a => a.untouchedTime.TotalMinutes > MaxTokenUntouchedMinutes)
                    .Select(a => a.a.userId));

                foreach (var userIdForRemove in userIdsForRemove)
                {
                    userTokenDict.Remove(userIdForRemove);
                }
            }
        });
    }
}
