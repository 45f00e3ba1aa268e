/*
 * Abstract base for item caches that gives each closed generic type one shared reader-writer lock,
 * a refresh lock and an initialization flag, while subclasses supply loading, refreshing and
 * counting. Callers bracket reads with BeginRead and EndRead.
 */
using Valrarix.Api.Interfaces;
using Valrarix.Components.DependencyInjection;
using System.Collections.Generic;
using System.Threading;

namespace Valrarix.Api.Caches
{
    internal abstract class BaseCache<T> : IBaseCacheAdmin<T>
    {
        /// <summary>
        /// Static fields of a generic class exist once per T, so caches with different item types
        /// never share this lock or the Initialized flag.
        /// </summary>
        protected static readonly ReaderWriterLockSlim CacheLock = new();
        protected static readonly object RefreshLock = new object();

        protected static bool Initialized = false;
        public static bool IsInitialized => Initialized;

        public abstract void Init();
        public abstract void Init(IEnumerable<T> entries);
        public abstract void RefreshCache();

        /// <summary>
        /// Returns the amount of items stored in the concrete cache
        /// </summary>
        public long Count => GetItemCount();
        protected abstract long GetItemCount();

        /// <summary>
        /// Each BeginRead must be matched by EndRead on the same thread, or ExitReadLock throws.
        /// </summary>
        public void BeginRead()
        {
            CacheLock.EnterReadLock();
        }

        public void EndRead()
        {
            CacheLock.ExitReadLock();
        }

        protected void LogRefresh()
        {
            DI.Resolve<NLog.ILogger>().Info($"{GetType().Name} Refreshed. Items in cache: {GetItemCount()}");
        }

        protected void LogInit()
        {
            DI.Resolve<NLog.ILogger>().Info($"{GetType().Name} Initialized. Items in cache: {GetItemCount()}");
        }
    }
}
