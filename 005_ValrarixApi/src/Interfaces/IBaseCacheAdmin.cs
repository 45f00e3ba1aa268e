using System.Collections.Generic;

namespace Valrarix.Api.Interfaces
{
    /// <summary>
    /// T is contravariant, so an admin for a base type can be used where one for a derived entry
    /// type is expected.
    /// </summary>
    public interface IBaseCacheAdmin<in T>
    {
        /// <summary>
        /// Inits cache with empty values.
        /// </summary>
        void Init();

        /// <summary>
        /// <para>Inits cache with given entries.</para>
        /// <para>If given entries are empty then cache is cleared (not set to null).</para>
        /// </summary>
        /// <param name="entries"></param>
        void Init(IEnumerable<T> entries);

        /// <summary>
        /// Refreshes the cache from origin.
        /// </summary>
        void RefreshCache();

        /// <summary>
        /// Locks the cache for read access.
        /// </summary>
        void BeginRead();

        /// <summary>
        /// Unlocks the cache from read access.
        /// </summary>
        void EndRead();

        /// <summary>
        /// Returns the count of the cache entries.
        /// </summary>
        long Count { get; }
    }
}
