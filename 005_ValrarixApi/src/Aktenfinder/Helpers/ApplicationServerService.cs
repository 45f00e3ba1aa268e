/*
 * Reports the server as ready only when the cache has been initialized and a Nexus database
 * connection exists.
 */
using Valrarix.Api.Caches;
using Valrarix.Api.Services;
using Valrarix.Api.Util;

namespace Valrarix.Api.Aktenfinder.Helpers;

public class ApplicationServerService
{
    public virtual bool ServerIsReady()
    {
        return CacheService.CacheIsInitialized
        && NexusDbConnectionHelper.HasConnection();
    }        
}
