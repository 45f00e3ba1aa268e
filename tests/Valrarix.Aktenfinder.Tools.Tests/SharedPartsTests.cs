/*
 * Checks shared parts of the tools library: the logger handed out for ILogger, reading a user from
 * a signed JWT, and the check of application contexts.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using NLog;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using Valrarix.GlobalConstants;
using Xunit;

namespace Valrarix.Aktenfinder.Tools.Tests
{
    public class SharedPartsTests
    {
        [Fact]
        public void DiLoadsTheLoggingModuleAndGivesTheCallersLogger()
        {
            ILogger logger = DI.Resolve<ILogger>();

            // The logger must carry the full name of the test class that asked for it.
            Assert.Equal(typeof(SharedPartsTests).FullName, logger.Name);
        }

        [Fact]
        public void JwtToUserReadsTheClaimsAndTheLicenseContext()
        {
            // HS256 needs a key of at least 256 bits, so this text must stay at least 32 bytes
            // long.
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes("a test key that is long enough for HS256"));
            var userId = Guid.NewGuid();
            // The token is signed but has no issuer, audience or expiry. The assertions only cover
            // its claims.
            var token = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
                claims: new[]
                {
                    new Claim("Id", userId.ToString()),
                    new Claim("UserName", "Meier"),
                    new Claim("CanAccessSmartMail", "True"),
                    new Claim("CanModifyRenameTerms", "False"),
                    new Claim("VendorId", VendorIds.Valrarix.ToString()),
                    new Claim("ApplicationId", ApplicationIds.Smartmail.ToString())
                },
                signingCredentials: new SigningCredentials(key, SecurityAlgorithms.HmacSha256)));

            var user = new TokenReader().JwtToUser(token);

            Assert.Equal(userId, user.Id);
            Assert.Equal("Meier", user.Username);
            Assert.True(user.CanAccessSmartMail);
            Assert.False(user.CanModifyRenameTerms);
            // The VendorId and ApplicationId claims, written as GUID strings, must combine into
            // the Smartmail context.
            Assert.True(user.LicenseContext == ValidApplicationContexts.Smartmail);
        }

        [Fact]
        public void IsValidAcceptsSmartmailAndRefusesAnotherContext()
        {
            Assert.True(ValidApplicationContexts.IsValid(new ApplicationContext(VendorIds.Valrarix, ApplicationIds.Smartmail)));
            // The same vendor with a random application id must be refused, so IsValid has to
            // compare the application id as well as the vendor.
            Assert.False(ValidApplicationContexts.IsValid(new ApplicationContext(VendorIds.Valrarix, Guid.NewGuid())));
        }
    }
}
