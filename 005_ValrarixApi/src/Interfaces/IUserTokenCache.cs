using Valrarix.Components.GlobalTypes;
using Valrarix.Api.Types;
using Valrarix.Aktenfinder.Tools.Models;

namespace Valrarix.Api.Interfaces
{
    /// <summary>
    /// Keeps one token entry per user; also used to count licence pool usage and to drop stale
    /// sessions.
    /// </summary>
    internal interface IUserTokenCache
    {
        /// <summary>
        /// Stores a user token. Returns UserTokenCacheEntry with stored value in case 
        /// the user token entry already exists with different user token
        /// else null
        /// </summary>
        /// <param name="token"></param>
        UserTokenCacheEntry SetUserToken(string token);

        /// <summary>
        /// Returns the UserTokenCacheEntry for given user.
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        UserTokenCacheEntry GetTokenEntryForUser(User user);

        /// <summary>
        /// Checks if the license pool has reached limit.
        /// </summary>
        /// <param name="pool"></param>
        /// <param name="maxLicenses"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        bool HasLicensePoolReachedLimit(ApplicationContext pool, int maxLicenses, User user);

        /// <summary>
        /// Purges user token cache for expired and obsolete entries.
        /// Expired entries are entries with activity date > expiry date.
        /// Obsolete entries are entries whose user has been deleted in meantime.
        /// </summary>
        void Purge();
    }
}
