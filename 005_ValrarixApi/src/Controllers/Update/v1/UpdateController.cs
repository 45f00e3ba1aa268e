/*
 * Serves version 1 endpoints from which the add-in and its auto-updater can ask for their latest
 * version or fetch an update package. All work goes through one UpdateHelper created per
 * controller instance. The update endpoints combine package bytes, version and file name from
 * three separate helper calls into a single response object. Failures are logged with the
 * exception and answered as 500 carrying a fixed German message plus the exception text.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Components.DependencyInjection;
using Valrarix.DataTransfer.Models;
using System;

namespace Valrarix.Api.Controllers.Update.v1
{
    [ApiController]
    [ApiVersion("1")]
    public class UpdateController : ControllerBase
    {
        private readonly UpdateHelper _updateHelper;

        public UpdateController()
        {
            _updateHelper = new UpdateHelper();
        }

        /// <summary>
        /// Returns only the version, without package bytes; the add-in update endpoint below
        /// returns the same value alongside the data.
        /// </summary>
        [HttpPost("v1/wmsmartmail/addin/getlatestversion")]
        public ActionResult<Version?> GetLatestAddinVersion()
        {
            try
            {
                var latestVersion = _updateHelper.GetLatestAddinVersion();
                return Ok(latestVersion);
            }
            catch (Exception ex)
            {
                // The logger is resolved from the container only when an error occurs.
                var logger = DI.Resolve<NLog.ILogger>();
                logger.Error(ex, "Error reading latest version of addin.");
                return StatusCode(500, new Error { Message = "Beim Auslesen der neuesten WM Smartmail Version ist ein Fehler aufgetreten. " + ex.Message });
            }
        }

        [HttpPost("v1/wmsmartmail/addin/update")]
        public ActionResult<AddinUpdate?> UpdateAddin()
        {
            try
            {
                // The three properties are filled by separate helper calls in the order written;
                // if any one throws, no partial object is returned and the request ends as 500.
                var addinUpdate = new AddinUpdate()
                {
                    Data = _updateHelper.GetAddinInstallationZipFile(),
                    Version = _updateHelper.GetLatestAddinVersion(),
                    FileName = _updateHelper.GetAddinZipFileName()
                };
                return Ok(addinUpdate);
            }
            catch (Exception ex)
            {
                var logger = DI.Resolve<NLog.ILogger>();
                logger.Error(ex, "Error getting installation files of addin.");
                return StatusCode(500, new Error { Message = "Beim Bereitstellen des WM Smartmail Updates ist ein Fehler aufgetreten. " + ex.Message });
            }
        }

        /// <summary>
        /// Mirrors the add-in version endpoint but reads the auto-updater's version instead.
        /// </summary>
        [HttpPost("v1/wmsmartmail/autoupdater/getlatestversion")]
        public ActionResult<Version?> GetLatestAutoupdaterVersion()
        {
            try
            {
                var latestVersion = _updateHelper.GetLatestAutoupdaterVersion();
                return Ok(latestVersion);
            }
            catch (Exception ex)
            {
                var logger = DI.Resolve<NLog.ILogger>();
                logger.Error(ex, "Error reading latest version of autoupdater.");
                return StatusCode(500, new Error { Message = "Beim Auslesen der neuesten Autoupdater Version ist ein Fehler aufgetreten. " + ex.Message });
            }
        }

        [HttpPost("v1/wmsmartmail/autoupdater/update")]
        public ActionResult<AutoupdaterUpdate?> UpdateAutoupdater()
        {
            try
            {
                // Built the same way as the add-in package: data, version and file name each come
                // from their own helper call, and any failure yields 500.
                var autoupdaterUpdate = new AutoupdaterUpdate()
                {
                    Data = _updateHelper.GetAutoupdaterInstallationZipFile(),
                    Version = _updateHelper.GetLatestAutoupdaterVersion(),
                    FileName = _updateHelper.GetAutoupdaterZipFileName()
                };
                return Ok(autoupdaterUpdate);
            }
            catch (Exception ex)
            {
                var logger = DI.Resolve<NLog.ILogger>();
                logger.Error(ex, "Error getting installation files of autoupdater.");
                return StatusCode(500, new Error { Message = "Beim Bereitstellen des Autoupdater Updates ist ein Fehler aufgetreten. " + ex.Message });
            }
        }
    }
}
