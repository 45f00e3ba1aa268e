/*
 * Reports Healthy while the static NexusDbService.HasNexusDbConnection flag is true and Unhealthy
 * otherwise, synchronously, ignoring context and cancellation token.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Valrarix.Api.Services;
using System.Threading;
using System.Threading.Tasks;

namespace Valrarix.Api.Healthcheck;

public class NexusDbHealthCheck : IHealthCheck
{
    public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(NexusDbService.HasNexusDbConnection ? HealthCheckResult.Healthy() : HealthCheckResult.Unhealthy());
    }
}
