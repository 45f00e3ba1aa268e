/*
 * Checks whether files can be created in the document directory of each licensed product and
 * publishes the result as a health status. Once NexusDB is reachable, the background loop probes
 * each directory about hourly and stores the outcome in static flags. GetHealthStatus reads those
 * flags. While NexusDB is unreachable, or after an exception, the loop tries again after five
 * seconds.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Valrarix.Api.Helpers;
using Valrarix.Api.Interfaces;
using Valrarix.Api.Util;
using Valrarix.Api.Services;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using Valrarix.Components.GlobalTypes.Exceptions;

namespace Valrarix.Api.Services;

public class FileDirectoryWriteAccessService : BackgroundService
{
    /// <summary>
    /// These flags default to false, so if NexusDB is connected before the first check finishes,
    /// GetHealthStatus reports Unhealthy.
    /// </summary>
    private static bool _hasWriteAccessScanMacsFileDir;
    private static bool _hasWriteAccessWinMacsFileDir;
    private static bool _hasWriteAccessInsoMacsFileDir;

    /// <summary>
    /// Reports Degraded without a NexusDB connection whatever the flags say, Healthy only when all
    /// three flags are true, and Unhealthy otherwise.
    /// </summary>
    public static HealthCheckResult GetHealthStatus()
    {
        if (!NexusDbService.HasNexusDbConnection)
        {
            return HealthCheckResult.Degraded();
        }

        if (_hasWriteAccessWinMacsFileDir && _hasWriteAccessInsoMacsFileDir && _hasWriteAccessScanMacsFileDir)
        {
            return HealthCheckResult.Healthy();
        }

        return HealthCheckResult.Unhealthy();
    }

    /// <inheritdoc />
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Successful checks repeat hourly; the five-second interval applies while NexusDB is down
        // and after an exception.
        var refreshInterval = new TimeSpan(1, 0, 0); // 1 stunde
        var refreshIntervalFailedInitRetry = new TimeSpan(0, 0, 5); // 5 Sekunden
        while (!stoppingToken.IsCancellationRequested)
            try
            {
                if (NexusDbService.HasNexusDbConnection)
                {
                    // check write accesses
                    if (DI.Resolve<ILicenseInfo>().LicensedScanMacs)
                    {
                        try
                        {
                            // ScanMacs is checked against the OLE directory; an exception while
                            // getting the path also counts as not writable.
                            _hasWriteAccessScanMacsFileDir = IsDirectoryWritable(PathHelper.GetOleDir());
                        }
                        catch
                        {
                            _hasWriteAccessScanMacsFileDir = false;
                        }
                    }
                    else
                    {
                        // A product without a license counts as writable, so it cannot make the
                        // health status Unhealthy.
                        _hasWriteAccessScanMacsFileDir = true;
                    }

                    if (DI.Resolve<ILicenseInfo>().LicensedWinMacs)
                    {
                        try
                        {
                            _hasWriteAccessWinMacsFileDir = IsDirectoryWritable(PathHelper.GetDocumentDir(RagProduct.WinMacs));
                        }
                        catch
                        {
                            _hasWriteAccessWinMacsFileDir = false;
                        }
                    }
                    else
                    {
                        _hasWriteAccessWinMacsFileDir = true;
                    }

                    if (DI.Resolve<ILicenseInfo>().LicensedInsoMacs)
                    {
                        try
                        {
                            _hasWriteAccessInsoMacsFileDir =
                                IsDirectoryWritable(PathHelper.GetDocumentDir(RagProduct.InsoMacs));
                        }
                        catch
                        {
                            _hasWriteAccessInsoMacsFileDir = false;
                        }
                    }
                    else
                    {
                        _hasWriteAccessInsoMacsFileDir = true;
                    }

                    DI.Resolve<ILogger>().Info("Finished checking write accesses to app document directories.");
                }
                else
                {
                    // The continue skips the hourly delay, so the connection is checked again
                    // after five seconds.
                    await Task.Delay(refreshIntervalFailedInitRetry, stoppingToken);
                    continue;
                }


                await Task.Delay(refreshInterval, stoppingToken);
            }
            catch (Exception exc)
            {
                DI.Resolve<ILogger>().Warn(exc);
                await Task.Delay(refreshIntervalFailedInitRetry, stoppingToken);
            }
    }

    /// <summary>
    /// Creates a randomly named file with a one-byte buffer and DeleteOnClose, so the file is
    /// removed when the using block disposes the stream. Any exception, such as a missing directory
    /// or denied access, yields false.
    /// </summary>
    private static bool IsDirectoryWritable(string dirPath)
    {
        try
        {
            using (FileStream fs = File.Create(
                       Path.Combine(
                           dirPath,
                           Path.GetRandomFileName()
                       ),
                       1,
                       FileOptions.DeleteOnClose)
                  )
            { }

            return true;
        }
        catch
        {
            return false;
        }
    }
}
