/*
 * Holds one user's identity, license flags and access rights. TokenReader.JwtToUser fills it from
 * JWT claims.
 */
using System;
using Valrarix.Components.GlobalTypes;

namespace Valrarix.Aktenfinder.Tools.Models
{
    public class User
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Starts empty, but JwtToUser assigns the claim value directly, so it becomes null when
        /// the UserName claim is absent.
        /// </summary>
        public string Username { get; set; } = string.Empty;
        /// <summary>
        /// JwtToUser never sets this, so a user built from a token keeps the empty default.
        /// </summary>
        public string Password { get; set; } = string.Empty;
        public bool IsSuperAdmin { get; set; }
        public bool LicensedWinMacsLawyerDossiers { get; set; }
        public bool LicensedWinMacsNotaryDossiers { get; set; }
        public bool LicensedWmSafeguard { get; set; }
        public bool LicensedInsoMacs { get; set; }
        public bool LicensedScanMacs { get; set; }
        public bool LicensedSmartMail { get; set; }
        public bool CanAccessSmartMail { get; set; }
        public bool CanModifyRenameTerms { get; set; }
        public bool CanAccessLawyerDossiers { get; set; }
        public bool CanAccessNotaryDossiers { get; set; }
        public ApplicationContext LicenseContext { get; set; }
    }
}
