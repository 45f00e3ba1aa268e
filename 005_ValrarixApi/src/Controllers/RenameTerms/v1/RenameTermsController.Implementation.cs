/*
 * Serves version 1 endpoints that list, add, change and remove rename terms, passing each request
 * to a helper that does the actual work. Every endpoint first asks the application server service
 * whether the server is ready and answers 500 if not. The three changing endpoints then resolve
 * the caller's user from the Authorization header and answer 401 unless that user may modify
 * rename terms, while listing skips that check. Exceptions anywhere in a handler are logged
 * through the resolved logger and returned as 500 with the exception message appended.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using NLog;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Components.DependencyInjection;
using Valrarix.DataTransfer.Models;
using System;
using System.Collections.Generic;

namespace Valrarix.Api.Controllers.RenameTerms.v1
{
    [ApiController]
    [ApiVersion("1")]
    public class RenameTermsController : ControllerBase
    {
        /// <summary>
        /// Consulted at the start of every handler; a false answer stops the request before any
        /// helper runs.
        /// </summary>
        private readonly ApplicationServerService _applicationServerService;
        private readonly RenameTermsControllerHelper _renameTermsControllerHelper;
        /// <summary>
        /// Used only by IsAuthorized to turn the raw Authorization header into a user with rights.
        /// </summary>
        private readonly DossierControllerHelper _dossierControllerHelper;

        /// <summary>
        /// Each controller instance builds its own three collaborators here rather than receiving
        /// them from the container.
        /// </summary>
        public RenameTermsController()
        {
            if (_applicationServerService == null)
            {
                _applicationServerService = new ApplicationServerService();
            }

            if (_renameTermsControllerHelper == null)
            {
                _renameTermsControllerHelper = new RenameTermsControllerHelper();
            }

            if (_dossierControllerHelper == null)
            {
                _dossierControllerHelper = new DossierControllerHelper();
            }
        }

        /// <summary>
        /// Returns the helper's dictionary as it is; no Authorization header is read, so any caller
        /// reaching a ready server gets the list.
        /// </summary>
        [HttpPost("v1/wmsmartmail/renameterms/getall")]
        public ActionResult<Dictionary<string, string>?> GetAll()
        {
            try
            {
                if (!_applicationServerService.ServerIsReady())
                {
                    var loggerErr = DI.Resolve<ILogger>();
                    loggerErr.Error("Aborted fetching all rename terms process because server was not ready.");
                    return StatusCode(500, new Error { Message = "Beim Auslesen bzw. Modifizieren der Vorlagen ist ein Fehler aufgetreten. Der Server war nicht bereit, die Anfrage zu verarbeiten." });
                }

                var renameTerms = _renameTermsControllerHelper.GetAll();

                return Ok(renameTerms);
            }
            catch (Exception ex)
            {
                var logger = DI.Resolve<ILogger>();
                logger.Log(LogLevel.Error, ex.ToString());
                return StatusCode(500, new Error { Message = "Beim Auslesen bzw. Modifizieren der Vorlagen ist ein Fehler aufgetreten. " + ex.Message });
            }
        }

        [HttpPost("v1/wmsmartmail/renameterms/add")]
        public ActionResult Add([FromBody] KeyValuePair<string, string> keyValuePair, [FromHeader(Name = "Authorization")] string authHeader)
        {

            try
            {
                // Readiness is tested before authorization, so an unready server answers 500 even
                // to a caller who would otherwise be refused with 401.
                if (!_applicationServerService.ServerIsReady())
                {
                    var loggerErr = DI.Resolve<ILogger>();
                    loggerErr.Error("Aborted adding rename term process because server was not ready.");
                    return StatusCode(500, new Error { Message = "Beim Auslesen bzw. Modifizieren der Vorlagen ist ein Fehler aufgetreten. Der Server war nicht bereit, die Anfrage zu verarbeiten." });
                }

                if (!IsAuthorized(authHeader))
                {
                    return Unauthorized();
                }

                // Key and value arrive as one JSON-bound pair; what happens with an existing or
                // empty key is decided by the helper.
                _renameTermsControllerHelper.Add(keyValuePair);

                return Ok();
            }
            catch (Exception ex)
            {
                var logger = DI.Resolve<ILogger>();
                logger.Log(LogLevel.Error, ex.ToString());
                return StatusCode(500, new Error { Message = "Beim Auslesen bzw. Modifizieren der Vorlagen ist ein Fehler aufgetreten. " + ex.Message });
            }
        }

        [HttpPost("v1/wmsmartmail/renameterms/update")]
        public ActionResult Update([FromBody] RenameTermUpdateRequest renameTermUpdateRequest, [FromHeader(Name = "Authorization")] string authHeader)
        {
            try
            {
                if (!_applicationServerService.ServerIsReady())
                {
                    var loggerErr = DI.Resolve<ILogger>();
                    loggerErr.Error("Aborted updating rename term process because server was not ready.");
                    return StatusCode(500, new Error { Message = "Beim Auslesen bzw. Modifizieren der Vorlagen ist ein Fehler aufgetreten. Der Server war nicht bereit, die Anfrage zu verarbeiten." });
                }

                if (!IsAuthorized(authHeader))
                {
                    return Unauthorized();
                }

                // The request is passed on unchanged; this handler reads none of its members.
                _renameTermsControllerHelper.Update(renameTermUpdateRequest);

                return Ok();

            }
            catch (Exception ex)
            {
                var logger = DI.Resolve<ILogger>();
                logger.Log(LogLevel.Error, ex.ToString());
                return StatusCode(500, new Error { Message = "Beim Auslesen bzw. Modifizieren der Vorlagen ist ein Fehler aufgetreten. " + ex.Message });
            }
        }

        /// <summary>
        /// The key is bound from the raw request body as a single JSON string, not as a wrapper
        /// object.
        /// </summary>
        [HttpPost("v1/wmsmartmail/renameterms/remove")]
        public ActionResult Remove([FromBody] string key, [FromHeader(Name = "Authorization")] string authHeader)
        {
            try
            {
                if (!_applicationServerService.ServerIsReady())
                {
                    var loggerErr = DI.Resolve<ILogger>();
                    loggerErr.Error("Aborted removing rename term process because server was not ready.");
                    return StatusCode(500, new Error { Message = "Beim Auslesen bzw. Modifizieren der Vorlagen ist ein Fehler aufgetreten. Der Server war nicht bereit, die Anfrage zu verarbeiten." });
                }

                if (!IsAuthorized(authHeader))
                {
                    return Unauthorized();
                }

                _renameTermsControllerHelper.Remove(key);

                return Ok();

            }
            catch (Exception ex)
            {
                var logger = DI.Resolve<ILogger>();
                logger.Log(LogLevel.Error, ex.ToString());
                return StatusCode(500, new Error { Message = "Beim Auslesen bzw. Modifizieren der Vorlagen ist ein Fehler aufgetreten. " + ex.Message });
            }
        }

        /// <summary>
        /// Asks the dossier helper for the user behind the header and grants access only through
        /// its CanModifyRenameTerms flag. Nothing is caught here, so an exception while resolving
        /// the user, including dereferencing a null result, falls into the calling handler's 500
        /// branch rather than producing 401.
        /// </summary>
        private bool IsAuthorized(string authHeader)
        {
            User user = _dossierControllerHelper.GetLicensesAndRights(authHeader);

            return user.CanModifyRenameTerms;
        }
    }
}
