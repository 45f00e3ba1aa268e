/*
 * Polls NexusDbConnectionHelper every five seconds and publishes the result in the static
 * HasNexusDbConnection flag, which the cache and write-access services check before using the
 * database.
 */
using Valrarix.Api;
using Valrarix.Api.Interfaces;
using Valrarix.Api.Util;
using Valrarix.Components.DependencyInjection;
using Valrarix.Api.Services;

namespace Valrarix.Api.Services;

public class NexusDbService : BackgroundService
{
    /// <summary>
    /// False until the first poll completes, so dependent services wait at startup.
    /// </summary>
    public static bool HasNexusDbConnection;

    /// <inheritdoc />
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        const int refreshInterval = 5;
        var nextDbConnectionInit = new TimeSpan(0, 0, refreshInterval);
        while (!stoppingToken.IsCancellationRequested)
        {
            if (!stoppingToken.IsCancellationRequested) // dont refresh during shutdown
                HasNexusDbConnection = NexusDbConnectionHelper.HasConnection();

            await Task.Delay(nextDbConnectionInit, stoppingToken);
        }
    }
}
