/*
 * Sets up and runs the web host. It registers controllers that use Newtonsoft JSON, API
 * versioning, three health checks and three hosted background services, puts the authentication
 * middleware in front of the mapped endpoints, and serves the health report on two paths.
 */
using Asp.Versioning;
using Valrarix.Api.Healthcheck;
using Valrarix.Api.Middleware;
using Valrarix.Api.Services;

// The settings and the RacSys files are read relative to the program's folder.
Directory.SetCurrentDirectory(AppContext.BaseDirectory);
AppContext.SetSwitch("System.Drawing.EnableUnixSupport", true);

var builder = WebApplication.CreateBuilder(args);

// The client reads and writes its bodies with Newtonsoft.Json.
builder.Services.AddControllers().AddNewtonsoftJson();
builder.Services.AddApiVersioning(options =>
{
    options.DefaultApiVersion = new ApiVersion(1, 0);
    // A request that names no version is treated as version 1.0.
    options.AssumeDefaultVersionWhenUnspecified = true;
}).AddMvc();

builder.Services.AddHealthChecks()
    .AddCheck<NexusDbHealthCheck>(nameof(NexusDbHealthCheck))
    .AddCheck<CacheHealthCheck>(nameof(CacheHealthCheck))
    .AddCheck<FileDirectoryWriteAccessHealthCheck>(nameof(FileDirectoryWriteAccessHealthCheck));

builder.Services.AddHostedService<NexusDbService>();
builder.Services.AddHostedService<CacheService>();
builder.Services.AddHostedService<FileDirectoryWriteAccessService>();

var app = builder.Build();

// Registered before the endpoints, so it runs for every mapped route, including both health paths.
app.UseMiddleware<AuthMiddleware>();
app.MapHealthChecks("/health");
app.MapHealthChecks("/healthd");
app.MapControllers();

app.Run();

public partial class Program
{
}
