/*
 * Issues and validates HMAC-SHA256 signed JWTs that carry a user's identity, licence flags and
 * rights as text claims. Issuer, audience and key come from appsettings.json or an injected
 * IConfiguration. They are held in static fields, so the most recently constructed instance sets
 * them for all instances. GenerateToken registers new tokens with AuthenticationTokenValidator by
 * default, and ValidateToken needs both the signature checks and that validator's cache checks to
 * pass.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Api.Interfaces;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.Components.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;

namespace Valrarix.Api.Authentification;

public class TokenService
{
    private const string JwtIssuerPath = "Jwt:Issuer";
    private const string JwtAudiencePath = "Jwt:Audience";
    private const string JwtKeyPath = "Jwt:Key";

    /// <summary>
    /// Overwritten by every constructor; ValidateToken reads the key from it again on each call.
    /// </summary>
    private static IConfiguration _config;
    private static byte[] _jwtKey;
    private static string _jwtIssuer;
    private static string _jwtAudience;
    private readonly JwtSecurityTokenHandler _tokenHandler;

    public TokenService()
    {
        var config = new ConfigurationBuilder()
            .AddJsonFile("appsettings.json")
            .Build();
        _config = config;
        _jwtKey = GetJwtKey();
        _jwtIssuer = _config[JwtIssuerPath];
        _jwtAudience = _config[JwtAudiencePath];
        _tokenHandler = new JwtSecurityTokenHandler();
    }

    public TokenService(IConfiguration config)
    {
        _config = config;
        _jwtKey = GetJwtKey();
        _jwtIssuer = _config[JwtIssuerPath];
        _jwtAudience = _config[JwtAudiencePath];
        _tokenHandler = new JwtSecurityTokenHandler();
    }

    /// <summary>
    /// Expiry is timeNow plus addDays: a token issued at 10:00 with the default of 1 expires at
    /// 10:00 the next day, with no clock skew allowed. With registerToken false the token is not
    /// cached, and IsTokenInvalid rejects it unless the cache already holds that exact string for
    /// the user.
    /// </summary>
    public string GenerateToken(User user, int addDays = 1, DateTime? timeNow = null, bool registerToken = true)
    {
        timeNow ??= DateTime.Now;

        if (_config == null)
        {
            throw new ArgumentNullException(nameof(_config), "_config is null");
        }

        var key = new SymmetricSecurityKey(_jwtKey);
        var credentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);

        // Every value is stored as text: booleans as "True" or "False", Id as its Guid string, and
        // the licence context as separate VendorId and ApplicationId claims.
        var claimsForToken = new[]
        {
            new Claim("UserName", user.Username),
            new Claim("Id", user.Id.ToString()),
            new Claim("IsSuperAdmin", user.IsSuperAdmin.ToString()),
            new Claim("LicensedWinMacsLawyerDossiers", user.LicensedWinMacsLawyerDossiers.ToString()),
            new Claim("LicensedWinMacsNotaryDossiers", user.LicensedWinMacsNotaryDossiers.ToString()),
            new Claim("LicensedWmSafeguard", user.LicensedWmSafeguard.ToString()),
            new Claim("LicensedInsoMacs", user.LicensedInsoMacs.ToString()),
            new Claim("LicensedScanMacs", user.LicensedScanMacs.ToString()),
            new Claim("LicensedSmartMail", user.LicensedSmartMail.ToString()),
            new Claim("CanAccessLawyerDossiers", user.CanAccessLawyerDossiers.ToString()),
            new Claim("CanAccessNotaryDossiers", user.CanAccessNotaryDossiers.ToString()),
            new Claim("CanAccessSmartMail", user.CanAccessSmartMail.ToString()),
            new Claim("CanModifyRenameTerms", user.CanModifyRenameTerms.ToString()),
            new Claim("VendorId", user.LicenseContext.VendorId.ToString()),
            new Claim("ApplicationId", user.LicenseContext.ApplicationId.ToString())
        };

        var tokenDescriptor = new JwtSecurityToken(
            issuer: _jwtIssuer,
            audience: _jwtAudience,
            claimsForToken,
            null,
            expires: timeNow.Value.AddDays(addDays),
            signingCredentials: credentials);

        // Registration happens after signing, so the cache holds exactly the string returned to
        // the caller.
        var token = new JwtSecurityTokenHandler().WriteToken(tokenDescriptor);
        if (registerToken)
        {
            AuthenticationTokenValidator.RegisterUserToken(token);
        }

        return token;
    }

    /// <summary>
    /// Returns false for any signature, issuer, audience or lifetime failure, and also when the
    /// token cache rejects the token. Only an empty token or a null configuration throws.
    /// </summary>
    public bool ValidateToken(string jwt)
    {
        if (string.IsNullOrEmpty(jwt))
        {
            throw new ArgumentException("Authentication token cannot be empty.");
        }

        if (_config == null)
        {
            throw new ArgumentNullException(nameof(_config), "_config is null");
        }

        try
        {
            _tokenHandler.ValidateToken(jwt, new TokenValidationParameters
            {
                ValidateIssuerSigningKey = true,
                ValidateIssuer = true,
                ValidateAudience = true,
                ValidIssuer = _jwtIssuer,
                ValidAudience = _jwtAudience,
                ValidateLifetime = true,
                ClockSkew = TimeSpan.Zero,
                IssuerSigningKey = new SymmetricSecurityKey(GetJwtKey())
            }, out _);

            if (AuthenticationTokenValidator.IsTokenInvalid(jwt))
            {
                return false;
            }
        }
        catch
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Reads Jwt:Key and encodes it as UTF-8. A missing key throws, which stops construction.
    /// </summary>
    private static byte[] GetJwtKey()
    {
        var encoding = Encoding.UTF8;
        var jwtKeyString = _config?[JwtKeyPath];
        if (jwtKeyString is null)
        {
            throw new InvalidOperationException();
        }

        return encoding.GetBytes(jwtKeyString);
    }
}
