namespace Valrarix.Api.Interfaces
{
    /// <summary>
    /// Initialisation only; there is no incremental refresh here.
    /// </summary>
    internal interface IWmSafeGuardCacheAdmin
    {
        /// <summary>
        /// Inits the WmSafeGuard cache from database
        /// </summary>
        void Init();
    }
}
