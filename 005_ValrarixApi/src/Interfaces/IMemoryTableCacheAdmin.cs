namespace Valrarix.Api.Interfaces
{
    /// <summary>
    /// Adds a table name to the base cache admin operations.
    /// </summary>
    public interface IMemoryTableCacheAdmin<in T> : IBaseCacheAdmin<T>
    {
        /// <summary>
        /// Returns the cache's table name.
        /// </summary>
        string CacheTableName { get; }
    }
}
