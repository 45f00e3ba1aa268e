/*
 * Handles anonymous login and the fetching of a per-user password over API version 1. Login checks
 * server readiness, authenticates the credentials and checks the license pool. On success it
 * returns a one-day token built from the user enriched with licenses and rights; failures map to
 * 401 or 500 with an Error message. RagUserPassword reads licenses and rights from the
 * Authorization header and returns the password looked up for that username, turning any exception
 * into a logged 500.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Valrarix.Api.Authentification;
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Api.Models.Authentication;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.Api.Interfaces;
using Valrarix.Api.Util;
using Valrarix.Components.DependencyInjection;
using Valrarix.DataTransfer.Models;
using System;
using Asp.Versioning;
using Valrarix.GlobalConstants;

namespace Valrarix.Api.Controllers.Authentication.v1
{
    [ApiController]
    [ApiVersion("1")]
    public class AuthenticationController : ControllerBase
    {
        /// <summary>
        /// Static, so it is filled on the first GenerateToken call and then reused by all
        /// controller instances.
        /// </summary>
        private static ILicenseInfo _licenseInfo;
        private readonly TokenService _tokenService;
        private readonly AuthenticationControllerHelper _authControllerHelper;
        private readonly ApplicationServerService _applicationServerService;
        private readonly DossierControllerHelper _dossierControllerHelper;

        /// <summary>
        /// The parameterless constructor creates each helper and service itself instead of
        /// receiving them.
        /// </summary>
        public AuthenticationController()
        {
            if(_dossierControllerHelper == null)
            {
                _dossierControllerHelper = new DossierControllerHelper();
            }
            _tokenService = new TokenService();
            if (_authControllerHelper == null)
            {
                _authControllerHelper = new AuthenticationControllerHelper();
            }
            if (_applicationServerService == null)
            {
                _applicationServerService = new ApplicationServerService();
            }
        }

        // Constructor for custom configuration
        internal AuthenticationController(TokenService tokenService, AuthenticationControllerHelper authControllerHelper, ApplicationServerService applicationServerService)
        {
            _tokenService = tokenService;
            _authControllerHelper = authControllerHelper;
            _applicationServerService = applicationServerService;
        }

        /// <summary>
        /// Licenses are written onto the user before rights are read, and TokenService receives the
        /// user only after both steps. A null timeNow is passed on to TokenService unchanged.
        /// </summary>
        private string GenerateToken(User user, int addDays, DateTime? timeNow = null)
        {
            if (_licenseInfo == null)
            {
                _licenseInfo = DI.Resolve<ILicenseInfo>();
            }

            user = _authControllerHelper.WriteLicenses(user, _licenseInfo);

            user = _authControllerHelper.GetRights(user);

            return _tokenService.GenerateToken(user, addDays, timeNow);
        }

        [AllowAnonymous]
        [HttpPost("v1/auth")]
        public ActionResult Login([FromBody] UserLogin userLogin)
        {
            // Refuses the login with 500 before the credentials are checked; the username is
            // logged at warning level.
            if (!_applicationServerService.ServerIsReady())
            {
                DI.Resolve<NLog.ILogger>().Warn($"Aborted login for user '{userLogin.Username}' because server was not ready.");
                return StatusCode(500,
                    new Error
                    {
                        Message = "Die Authentifizierung ist fehlgeschlagen. " +
                                  "Der Server war nicht bereit, die Anfrage zu verarbeiten."
                    });
            }

            AuthenticationResponse authResponse = _authControllerHelper.AuthenticateUser(userLogin);

            // Check for license pool exceeded only if authentication was successful
            if (authResponse.Status == AuthenticationStatus.Successful)
            {
                // A successful status without a user is treated as an unknown error, so neither
                // the license pool check nor GenerateToken ever gets a null user.
                if (authResponse.User == null)
                {
                    return StatusCode(500,
                        new Error { Message = "Die Authentifizierung ist fehlgeschlagen. Ein unbekannter Fehler ist aufgetreten." });
                }

                // This call initializes the user. LicensePool is set in `CheckLicensePool`.
                if (!DI.Resolve<ILicensePoolValidator>().CheckLicensePool(authResponse.User))
                {
                    // A full pool turns an otherwise successful login into LicensePoolExceeded,
                    // which the switch below answers with 401. The Error set here is not the one
                    // returned, because that case builds its own.
                    authResponse.Status = AuthenticationStatus.LicensePoolExceeded;
                    authResponse.Error = new Error
                    {
                        Message = "Die Authentifizierung ist fehlgeschlagen. Lizenzpool ausgeschöpft."
                    };
                }
            }

            switch (authResponse.Status)
            {
                case AuthenticationStatus.Successful:
                    // The token lifetime is one day. The token is created before the Smartmail
                    // check and is not returned if that check fails.
                    string token = GenerateToken(authResponse.User, 1);

                    // Only logins in the Smartmail context need both the SmartMail license and the
                    // access right; other contexts go straight to Ok.
                    if (authResponse.User.LicenseContext == ValidApplicationContexts.Smartmail)
                    {
                        if (!authResponse.User.LicensedSmartMail || !authResponse.User.CanAccessSmartMail)
                        {
                            // The code passed to the logger is picked from LicensedScanMacs and
                            // CanAccessSmartMail. For example, true with false gives 5 and false
                            // with true gives 6, while both true or both false give 4.
                            LoggerHelper.LogUnauthorizedLoginAttempt(
                                userLogin.Username,
                                authResponse.User.LicensedScanMacs
                                    ? (authResponse.User.CanAccessSmartMail
                                        ? 4
                                        : 5)
                                    : (authResponse.User.CanAccessSmartMail
                                        ? 6
                                        : 4));
                        
                            return StatusCode(401,
                                new Error
                                {
                                    Message = "Die Authentifizierung ist fehlgeschlagen. Keine Lizenz bzw. Rechte."
                                });
                        }
                    }

                    return Ok(token);       

                // The message does not reveal whether the username or the password was wrong.
                case AuthenticationStatus.NotFound:
                    return StatusCode(401,
                        new Error
                        {
                            Message = "Die Authentifizierung ist fehlgeschlagen. Der Benutzername oder das Passwort ist falsch."
                        });
                case AuthenticationStatus.LicensePoolExceeded:
                    return StatusCode(401,
                        new Error
                        {
                            Message = "Die Authentifizierung ist fehlgeschlagen. Lizenzpool ausgeschöpft."
                        });

                // Any status not handled above yields 500 with a generic message.
                default:
                    return StatusCode(500,
                        new Error { Message = "Die Authentifizierung ist fehlgeschlagen. Ein unbekannter Fehler ist aufgetreten." });
            }
        }

        [AllowAnonymous]
        [HttpPost("v1/raguserpassword")]
        public ActionResult RagUserPassword([FromHeader(Name = "Authorization")] string? authHeader)
        {
            try
            {
                // The readiness check is inside the try, so a failure there is also logged and
                // answered with 500.
                if (!_applicationServerService.ServerIsReady())
                {
                    DI.Resolve<NLog.ILogger>().Warn($"Aborted fetching of raguser password because server was not ready.");
                    return StatusCode(500,
                        new Error
                        {
                            Message = "Bei Laden des RagUser-Passworts ist ein Fehler aufgetreten. " +
                                      "Der Server war nicht bereit, die Anfrage zu verarbeiten."
                        });
                }

                // The header value may be null. Any exception from reading it or from the password
                // lookup ends in the catch block below.
                User user = _dossierControllerHelper.GetLicensesAndRights(authHeader);
                string ragUserPassword = _authControllerHelper.GetRagUserPassword(user.Username);
                return Ok(ragUserPassword);
            }
            catch (Exception ex)
            {
                DI.Resolve<NLog.ILogger>().Error(ex.ToString());
                // The exception details are only logged; the caller gets a generic response text.
                Error error = new Error { Message = "Bei Laden des RagUser-Passworts ist ein Fehler aufgetreten." };
                return StatusCode(500, error);
            }
        }
    }
}
