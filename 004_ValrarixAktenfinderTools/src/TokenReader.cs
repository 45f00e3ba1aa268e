/*
 * Reads claims from a JWT string and maps them onto a User. GetJwtClaim parses the token and
 * returns the first claim of the given type as text. The Guid and bool readers convert that text,
 * and JwtToUser calls them once per property, parsing the token again each time. A token that
 * cannot be parsed makes GetJwtClaim return null, so it appears as Guid.Empty, false or a null
 * name rather than an error.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.Components.GlobalTypes;

namespace Valrarix.Aktenfinder.Tools
{
    public class TokenReader
    {
        public static Guid GetGuidForJwtClaim(string jwt, string claimName)
        {
            CheckParameters(jwt, claimName);

            var value = GetJwtClaim(jwt, claimName);
            
            // A missing claim gives Guid.Empty, but a present value that is not a valid Guid makes
            // the constructor throw FormatException.
            return value != null ? new Guid(value) : Guid.Empty;
        }

        public static bool GetBoolForJwtClaim(string jwt, string claimName)
        {
            CheckParameters(jwt, claimName);

            var value = GetJwtClaim(jwt, claimName);

            // Only the text 'true' in any letter case counts. Values such as '1' or 'yes' give
            // false.
            return value != null && value.ToLower() == "true";
        }

        public static string GetJwtClaim(string jwt, string claimName)
        {
            CheckParameters(jwt, claimName);

            try
            {
                var handler = new JwtSecurityTokenHandler();
                var jsonToken = handler.ReadJwtToken(jwt);
                // Claim types are matched exactly, case included, and only the first of several
                // claims with that type is used.
                return jsonToken.Claims.FirstOrDefault(c => c.Type == claimName)?.Value;
            }
            catch
            {
                // Any parsing error becomes null, the same result as a missing claim.
                return null;
            }
        }

        public User JwtToUser(string jwt)
        {
            if (string.IsNullOrWhiteSpace(jwt))
            {
                throw new ArgumentException("jwt cannot be empty");
            }

            // Password is not set. LicenseContext is built from the VendorId and ApplicationId
            // claims, and either one is Guid.Empty when absent.
            var user = new User
                       {
                           Id = GetGuidForJwtClaim(jwt, "Id"),
                           Username = GetJwtClaim(jwt, "UserName"),
                           IsSuperAdmin = GetBoolForJwtClaim(jwt, "IsSuperAdmin"),
                           LicensedWinMacsLawyerDossiers = GetBoolForJwtClaim(jwt, "LicensedWinMacsLawyerDossiers"),
                           LicensedWinMacsNotaryDossiers = GetBoolForJwtClaim(jwt, "LicensedWinMacsNotaryDossiers"),
                           LicensedWmSafeguard = GetBoolForJwtClaim(jwt, "LicensedWmSafeguard"),
                           LicensedInsoMacs = GetBoolForJwtClaim(jwt, "LicensedInsoMacs"),
                           LicensedScanMacs = GetBoolForJwtClaim(jwt, "LicensedScanMacs"),
                           LicensedSmartMail = GetBoolForJwtClaim(jwt, "LicensedSmartMail"),
                           CanAccessLawyerDossiers = GetBoolForJwtClaim(jwt, "CanAccessLawyerDossiers"),
                           CanAccessNotaryDossiers = GetBoolForJwtClaim(jwt, "CanAccessNotaryDossiers"),
                           CanAccessSmartMail = GetBoolForJwtClaim(jwt, "CanAccessSmartMail"),
                           CanModifyRenameTerms = GetBoolForJwtClaim(jwt, "CanModifyRenameTerms"),
                           LicenseContext = new ApplicationContext(GetGuidForJwtClaim(jwt, "VendorId"), GetGuidForJwtClaim(jwt, "ApplicationId"))
                       };
            return user;
        }

        /// <summary>
        /// Both checks reject null, empty and whitespace-only values before any parsing.
        /// </summary>
        private static void CheckParameters(string jwt, string claimName)
        {
            if (string.IsNullOrWhiteSpace(jwt))
            {
                throw new ArgumentException("jwt cannot be empty");
            }

            if (string.IsNullOrWhiteSpace(claimName))
            {
                throw new ArgumentException("claimName cannot be empty");
            }
        }
    }
}
