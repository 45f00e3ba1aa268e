/*
 * Reports Healthy once the static CacheService.CacheIsInitialized flag is set and Unhealthy
 * otherwise, synchronously, ignoring context and cancellation token.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Valrarix.Api.Services;
using System.Threading;
using System.Threading.Tasks;

namespace Valrarix.Api.Healthcheck;

public class CacheHealthCheck : IHealthCheck
{
    public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(CacheService.CacheIsInitialized ? HealthCheckResult.Healthy() : HealthCheckResult.Unhealthy());
    }
}
