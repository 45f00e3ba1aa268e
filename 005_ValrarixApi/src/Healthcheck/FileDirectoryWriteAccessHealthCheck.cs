/*
 * Passes on the HealthCheckResult that FileDirectoryWriteAccessService computes, unchanged and
 * synchronously, without using the context or cancellation token.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Valrarix.Api.Services;
using System.Threading;
using System.Threading.Tasks;

namespace Valrarix.Api.Healthcheck;

public class FileDirectoryWriteAccessHealthCheck : IHealthCheck
{
    public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(FileDirectoryWriteAccessService.GetHealthStatus());
    }
}
