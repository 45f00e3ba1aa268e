using Microsoft.AspNetCore.Http;
using Valrarix.Api.Authentification;
using Valrarix.Api.Util;
using Valrarix.Components.DependencyInjection;

namespace Valrarix.Api.Middleware;

/// <summary>
/// Rejects with 401 every request whose path is not on the exception list and that lacks a valid
/// Authorization header.
/// </summary>
public class AuthMiddleware
{
    /// <summary>
    /// The next <see cref="RequestDelegate"/> of the pipeline.
    /// </summary>
    private readonly RequestDelegate _next;
    
    /// <summary>
    /// The <see cref="TokenService" /> used to validate tokens.
    /// </summary> 
    private readonly TokenService _tokenService;

    /// <summary>  
    ///  List of all methods that are not authenticated via the authentication middleware.
    /// </summary> 
    private readonly List<string> _authExceptions; 
        
    public AuthMiddleware(RequestDelegate next)
    {
        _next = next;
        _tokenService = new TokenService();
        // The list is built once per middleware instance, so API versions added later are not
        // picked up until restart.
        _authExceptions = GetAuthExceptions();
    }

    public async Task InvokeAsync(HttpContext context) 
    {
        string? path = context.Request.Path;
        // The comparison is exact and case sensitive, so "/Health" or a trailing slash still needs
        // a token.
        if (_authExceptions.Contains(path))
        {
            await _next(context);
            return;
        }

        // The whole header value, including any scheme prefix, is handed to the token check.
        string? token = context.Request.Headers.Authorization;
        if (string.IsNullOrWhiteSpace(token))
        {
            // The pipeline stops here with an empty 401 body; later middleware never runs.
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            return;
        }
        
        if (!_tokenService.ValidateToken(token))
        {
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            return;
        }
       
        await _next(context);
    } 
    
    /// <summary>
    /// Builds the open paths: health endpoints without a version and, for each API version, login
    /// and the add-in update endpoints.
    /// </summary>
    private static List<string> GetAuthExceptions()
    {
        List<string> authExceptions =
        [
            // Health should be included but the segment structure is different because it contains no api version.
            "/health",
            "/healthd"
        ];


        foreach (string version in ApiVersionService.ApiVersions)
        {
            authExceptions.Add("/" + version + "/auth");
            authExceptions.Add("/" + version + "/wmsmartmail/addin/getlatestversion");
            authExceptions.Add("/" + version + "/wmsmartmail/addin/update");
            authExceptions.Add("/" + version + "/wmsmartmail/autoupdater/getlatestversion");
            authExceptions.Add("/" + version + "/wmsmartmail/autoupdater/update");
        }
        
        foreach (string exception in authExceptions)
        {
            DI.Resolve<NLog.ILogger>().Info("Added authentication middleware exception: " + exception);    
        }

        return authExceptions;
    }
}
