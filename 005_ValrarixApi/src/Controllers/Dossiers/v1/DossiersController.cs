/*
 * Exposes version-1 POST endpoints that find dossiers for an e-mail, import an e-mail into a
 * dossier, read or update a user's mail import history, and return per-user lookup lists. Each
 * action first checks that the application server is ready. Where a user is needed, it resolves
 * the user's licenses and rights from the Authorization header. It then delegates to a helper,
 * service or cache resolved through DI, and turns any exception into a 500 response whose Error
 * message ends with the exception text. The four dossier lookups share one pipeline: collect
 * candidates, remove duplicates, apply the safeguard filter, then add document categories,
 * register nodes and, when licensed, clerks.
 */
using NLog;
using Microsoft.AspNetCore.Mvc;
using Valrarix.DataTransfer.Models.DTOs;
using Valrarix.DataTransfer.Models;
using System.Net;
using Asp.Versioning;
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Components.DependencyInjection;
using Valrarix.Api.Interfaces;
using Valrarix.Api.Services;

namespace Valrarix.Api.Controllers.Dossiers.v1
{
    [ApiController]
    [ApiVersion("1")]
    public class DossiersController : ControllerBase
    {
        private readonly DossierControllerHelper _dossierControllerHelper;
        private readonly DocumentCategoryHelper _documentCategoryHelper;
        private readonly DossierImportHelper _dossierImportHelper;
        private readonly ApplicationServerService _applicationServerService;
        private readonly MailImportHistoryHelper _mailImportHistoryHelper;
        /// <summary>
        /// Set by the field initializer, so it exists under both constructors, including the test
        /// constructor that does not take it. ProposeAll and SearchAll use it, while Propose and
        /// Search use the register node cache from DI instead.
        /// </summary>
        private readonly RegisterNodeService _registerNodeService = new RegisterNodeService();

        /// <summary>
        /// Builds each helper and service with its parameterless constructor.
        /// </summary>
        public DossiersController()
        {
            if (_dossierControllerHelper == null)
            {
                _dossierControllerHelper = new DossierControllerHelper();
            }

            if (_documentCategoryHelper == null)
            {
                _documentCategoryHelper = new DocumentCategoryHelper();
            }

            if (_dossierImportHelper == null) 
            { 
                _dossierImportHelper = new DossierImportHelper(); 
            }

            if (_applicationServerService == null) 
            { 
                _applicationServerService = new ApplicationServerService(); 
            }
            if (_mailImportHistoryHelper == null)
            {
                _mailImportHistoryHelper = new MailImportHistoryHelper();
            }
        }

        // For unit tests
        internal DossiersController(DossierControllerHelper dossierControllerHelper, DocumentCategoryHelper categoryHelper, DossierImportHelper importHelper, ApplicationServerService applicationServerService, MailImportHistoryHelper mailImportHistoryHelper)
        {
            // Stores the given instances without null checks. A test passing null for a helper
            // gets a NullReferenceException in the action that uses it, and that action's catch
            // turns it into a 500.
            _dossierControllerHelper = dossierControllerHelper;
            _documentCategoryHelper = categoryHelper;
            _dossierImportHelper = importHelper;
            _applicationServerService = applicationServerService;
            _mailImportHistoryHelper = mailImportHistoryHelper;
        }

        /// <summary>
        /// Suggests active dossiers for an e-mail from three sources: active dossiers for reference
        /// numbers, dossiers for external reference numbers from the external reference cache, and
        /// active dossiers for addresses. The first two are skipped when their lists are empty, but
        /// the address lookup always runs. Example: two reference-number hits and one address hit
        /// naming the same dossier give three entries before RemoveDuplicateDossiers runs.
        /// </summary>
        [HttpPost]
        [Route("v1/wmsmartmail/dossiers/propose")]
        public ActionResult<List<Dossier>> Propose([FromBody] ProposeDto dto, [FromHeader(Name = "Authorization")] string authHeader)
        {
            try
            {
                // Checked before any lookup so nothing is queried on a server that is not ready.
                // The caller gets 500 with a fixed message rather than an exception text.
                if (!_applicationServerService.ServerIsReady())
                {
                    DI.Resolve<ILogger>().Log(LogLevel.Warn, "Aborted dossier propose process because server was not ready.");
                    return StatusCode(500, new Error { Message = "Bei der automatischen Suche nach aktiven Akten ist ein Fehler aufgetreten. Der Server war nicht bereit, die Anfrage zu verarbeiten." });
                }

                // Everything below is scoped to this user; a failure while resolving it throws and
                // ends in the catch as a 500.
                var user = _dossierControllerHelper.GetLicensesAndRights(authHeader);
                var dossiers = new List<Dossier>();

                // A null ReferenceNumbers or ExternalReferenceNumbers list throws here and is
                // reported as a 500.
                if (dto.ReferenceNumbers.Count > 0)
                {
                    dossiers.AddRange(_dossierControllerHelper.GetActiveDossiersForRefNumbers(user, dto));
                }

                if (dto.ExternalReferenceNumbers.Count > 0)
                {
                    dossiers.AddRange(DI.Resolve<IExternalReferenceNumberCacheAdmin>().GetDossiersForExRefNumbers(user, dto.ExternalReferenceNumbers));
                }

                dossiers.AddRange(_dossierControllerHelper.GetActiveDossiersForAddresses(user, dto));

                // Deduplicating before the safeguard filter means the filter and every enrichment
                // step see each dossier once.
                dossiers = DossierControllerHelper.RemoveDuplicateDossiers(dossiers);

                // Applied after all sources are merged, so dossiers from the external reference
                // cache pass the same filter as the others.
                dossiers = DI.Resolve<IWmSafeGuard>().ApplyWmSafeguardFilter(user, dossiers);

                // Enrichment runs only after filtering, so only dossiers that will be returned are
                // enriched. The category helper returns the list that is used from here on.
                dossiers = _documentCategoryHelper.SetDocumentCategories(dossiers);
                // Its return value is not used; the list is passed on to Ok as it stands after
                // this call.
                DI.Resolve<IDossierRegisterNodeCache>().SetRegisterNodes(dossiers);

                // Clerks are attached only for users licensed for ScanMacs; for others the clerk
                // data is left as the earlier steps set it.
                if (user.LicensedScanMacs)
                {
                    DI.Resolve<IDossierClerkCache>().SetDossierClerks(dossiers);
                }

                return Ok(dossiers);
            }
            catch (Exception e)
            {
                // The full exception, including stack trace, goes to the log, while the client
                // only sees e.Message appended to the German text.
                DI.Resolve<ILogger>().Log(LogLevel.Error, e.ToString());
                var error = new Error { Message = "Bei der automatischen Suche nach aktiven Akten ist ein Fehler aufgetreten. " + e.Message };
                return StatusCode(500, error);
            }
        }

        /// <summary>
        /// Same pipeline as Propose, with two differences. Reference numbers use
        /// GetDossiersForRefNumbers instead of the active-only variant, and register nodes come
        /// from _registerNodeService instead of the DI cache. The address lookup is still the
        /// active variant.
        /// </summary>
        [HttpPost]
        [Route("v1/wmsmartmail/dossiers/propose-all")]
        public ActionResult<List<Dossier>> ProposeAll([FromBody] ProposeDto dto, [FromHeader(Name = "Authorization")] string authHeader)
        {
            try
            {
                if (!_applicationServerService.ServerIsReady())
                {
                    DI.Resolve<ILogger>().Log(LogLevel.Warn, "Aborted dossier propose-all process because server was not ready.");
                    return StatusCode(500, new Error { Message = "Bei der automatischen Suche nach allen Akten ist ein Fehler aufgetreten. Der Server war nicht bereit, die Anfrage zu verarbeiten." });
                }

                var user = _dossierControllerHelper.GetLicensesAndRights(authHeader);
                var dossiers = new List<Dossier>();

                if (dto.ReferenceNumbers.Count > 0)
                {
                    dossiers.AddRange(_dossierControllerHelper.GetDossiersForRefNumbers(user, dto));
                }

                if (dto.ExternalReferenceNumbers.Count > 0)
                {
                    dossiers.AddRange(DI.Resolve<IExternalReferenceNumberCacheAdmin>().GetDossiersForExRefNumbers(user, dto.ExternalReferenceNumbers));
                }

                dossiers.AddRange(_dossierControllerHelper.GetActiveDossiersForAddresses(user, dto));

                dossiers = DossierControllerHelper.RemoveDuplicateDossiers(dossiers);

                dossiers = DI.Resolve<IWmSafeGuard>().ApplyWmSafeguardFilter(user, dossiers);

                dossiers = _documentCategoryHelper.SetDocumentCategories(dossiers);
                _registerNodeService.SetRegisterNodes(dossiers);

                if (user.LicensedScanMacs)
                {
                    DI.Resolve<IDossierClerkCache>().SetDossierClerks(dossiers);
                }

                return Ok(dossiers);
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Log(LogLevel.Error, e.ToString());
                var error = new Error { Message = "Bei der automatischen Suche nach allen Akten ist ein Fehler aufgetreten. " + e.Message };
                return StatusCode(500, error);
            }
        }

        /// <summary>
        /// Manual search: the body is bound as a single JSON string and handed to
        /// GetDossiersForQuery. The result then goes through the same dedupe, filter and enrichment
        /// steps as Propose.
        /// </summary>
        [HttpPost]
        [Route("v1/wmsmartmail/dossiers/search")]
        public ActionResult<List<Dossier>> Search([FromBody] string searchQuery, [FromHeader(Name = "Authorization")] string authHeader)
        {
            try
            {
                if (!_applicationServerService.ServerIsReady())
                {
                    DI.Resolve<ILogger>().Log(LogLevel.Warn, "Aborted dossier search because server was not ready.");
                    return StatusCode(500, new Error { Message = "Bei der manuellen Suche nach Akten ist ein Fehler aufgetreten. Der Server war nicht bereit, die Anfrage zu verarbeiten." });
                }

                var user = _dossierControllerHelper.GetLicensesAndRights(authHeader);
                var dossiers = _dossierControllerHelper.GetDossiersForQuery(user, searchQuery);

                dossiers = DossierControllerHelper.RemoveDuplicateDossiers(dossiers);

                dossiers = DI.Resolve<IWmSafeGuard>().ApplyWmSafeguardFilter(user, dossiers);

                dossiers = _documentCategoryHelper.SetDocumentCategories(dossiers);
                DI.Resolve<IDossierRegisterNodeCache>().SetRegisterNodes(dossiers);

                if (user.LicensedScanMacs)
                {
                    DI.Resolve<IDossierClerkCache>().SetDossierClerks(dossiers);
                }

                return Ok(dossiers);
            }
            catch (Exception e)
            {
                // Logs the exception object itself rather than its string form as the propose
                // actions do.
                DI.Resolve<ILogger>().Log(LogLevel.Error, e);
                var error = new Error { Message = "Bei der manuellen Suche nach Akten ist ein Fehler aufgetreten. " + e.Message };
                return StatusCode(500, error);
            }
        }

        /// <summary>
        /// Same as Search, but it uses GetAllDossiersForQuery and sets register nodes through
        /// _registerNodeService instead of the DI cache.
        /// </summary>
        [HttpPost]
        [Route("v1/wmsmartmail/dossiers/search-all")]
        public ActionResult<List<Dossier>> SearchAll([FromBody] string searchQuery, [FromHeader(Name = "Authorization")] string authHeader)
        {
            try
            {
                if (!_applicationServerService.ServerIsReady())
                {
                    DI.Resolve<ILogger>().Log(LogLevel.Warn, "Aborted dossier search-all because server was not ready.");
                    return StatusCode(500, new Error { Message = "Bei der manuellen Suche nach allen Akten ist ein Fehler aufgetreten. Der Server war nicht bereit, die Anfrage zu verarbeiten." });
                }

                var user = _dossierControllerHelper.GetLicensesAndRights(authHeader);
                var dossiers = _dossierControllerHelper.GetAllDossiersForQuery(user, searchQuery);

                dossiers = DossierControllerHelper.RemoveDuplicateDossiers(dossiers);

                dossiers = DI.Resolve<IWmSafeGuard>().ApplyWmSafeguardFilter(user, dossiers);

                dossiers = _documentCategoryHelper.SetDocumentCategories(dossiers);
                _registerNodeService.SetRegisterNodes(dossiers);

                if (user.LicensedScanMacs)
                {
                    DI.Resolve<IDossierClerkCache>().SetDossierClerks(dossiers);
                }

                return Ok(dossiers);
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Log(LogLevel.Error, e);
                var error = new Error { Message = "Bei der manuellen Suche nach allen Akten ist ein Fehler aufgetreten. " + e.Message };
                return StatusCode(500, error);
            }
        }

        /// <summary>
        /// Imports one e-mail into a dossier. The request body may be up to 1,000,000,000 bytes, so
        /// large e-mail payloads are accepted. Both success and failure return an AssignResponse
        /// whose Status mirrors the HTTP status code.
        /// </summary>
        [HttpPost]
        [Route("v1/wmsmartmail/dossiers/assign")]
        [RequestSizeLimit(1000000000)]
        public ActionResult Assign([FromBody] AssignDto assignDto, [FromHeader(Name = "Authorization")] string authHeader)
        {
            try
            {
                if (!_applicationServerService.ServerIsReady())
                {
                    DI.Resolve<ILogger>().Log(LogLevel.Warn, "Aborted import process because server was not ready.");
                    return StatusCode(500, new AssignResponse
                    {
                        Status = HttpStatusCode.InternalServerError,
                        Error = new Error { Message = "Beim Importieren der E-Mail ist ein Fehler aufgetreten. Der Server war nicht bereit, die Anfrage zu verarbeiten." }
                    });
                }
                var user = _dossierControllerHelper.GetLicensesAndRights(authHeader);

                // ImportToScanMacs picks the target: ScanMacs when true, the Fachanwendung
                // otherwise. Exactly one of the two saves runs.
                if (assignDto.ImportToScanMacs)
                {
                    _dossierImportHelper.SaveEmailToScanMacs(user, assignDto);
                }
                else
                {
                    _dossierImportHelper.SaveEmailToFachanwendung(user, assignDto);
                }

                //Save last checked mail date after successful import
                _mailImportHistoryHelper.UpdateLastCheckedMailDate(user, assignDto.Email.DateSent);

                // Reached only when the save and the date update both succeeded. If either throws,
                // the catch returns 500, and a failed save leaves the last checked date unchanged.
                var response = new AssignResponse { Status = HttpStatusCode.OK };
                return Ok(response);
            }
            catch (Exception e)
            {
                // The log entry carries a message built from the DTO, so a failed import can be
                // traced to the e-mail it concerns.
                DI.Resolve<ILogger>().Log(LogLevel.Error, e, DossierImportLoggerHelper.GetMessageForFailedImport(assignDto));
                return StatusCode(500, new AssignResponse
                {
                    Status = HttpStatusCode.InternalServerError,
                    Error = new Error { Message = "Beim Importieren der E-Mail ist ein Fehler aufgetreten. " + e.Message }
                });
            }
        }

        /// <summary>
        /// Reports, for each given mail hash, whether the import history knows it. No Authorization
        /// header is read, so the answer does not depend on the user.
        /// </summary>
        [HttpPost]
        [Route("v1/wmsmartmail/dossiers/importhistory")]
        public ActionResult<Dictionary<string, bool>> ImportHistory([FromBody] List<string> mailHashes)
        {
            try
            {
                if (!_applicationServerService.ServerIsReady())
                {
                    DI.Resolve<ILogger>().Log(LogLevel.Warn, "Aborted getting importhistory process because server was not ready.");
                    return StatusCode(500, new Error { Message = "Beim Laden der Import-Historie ist ein Fehler aufgetreten. Der Server war nicht bereit, die Anfrage zu verarbeiten." });
                }

                // The returned dictionary is keyed by the hashes the caller sent.
                var foundMails = _mailImportHistoryHelper.GetMailImportHistory(mailHashes);
                return Ok(foundMails);
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Log(LogLevel.Error, e);
                return StatusCode(500, new Error { Message = "Beim Laden der Import-Historie ist ein Fehler aufgetreten. " + e.Message });
            }
        }

        /// <summary>
        /// Like ImportHistory, but maps each hash to an ImportHistory entry instead of a flag.
        /// </summary>
        [HttpPost]
        [Route("v1/wmsmartmail/dossiers/importhistorydetailed")]
        public ActionResult<Dictionary<string, ImportHistory>> ImportHistoryDetailed([FromBody] List<string> mailHashes)
        {
            try
            {
                if (!_applicationServerService.ServerIsReady())
                {
                    DI.Resolve<ILogger>().Log(LogLevel.Warn, "Aborted getting detailed importhistory process because server was not ready.");
                    return StatusCode(500, new Error { Message = "Beim Laden der Import-Historie ist ein Fehler aufgetreten. Der Server war nicht bereit, die Anfrage zu verarbeiten." });
                }

                var importHistory = _mailImportHistoryHelper.GetMailImportHistoryDetailed(mailHashes);
                return Ok(importHistory);
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Log(LogLevel.Error, e);
                return StatusCode(500, new Error { Message = "Beim Laden der Import-Historie ist ein Fehler aufgetreten. " + e.Message });
            }
        }

        /// <summary>
        /// Returns the user's last checked mail date as a nullable DateTime, so a user with no
        /// stored date gets null rather than an error.
        /// </summary>
        [HttpPost]
        [Route("v1/wmsmartmail/dossiers/getlastcheckedmaildate")]
        public ActionResult<DateTime?> GetLastCheckedMailDate([FromHeader(Name = "Authorization")] string authHeader)
        {
            try
            {
                if (!_applicationServerService.ServerIsReady())
                {
                    DI.Resolve<ILogger>().Log(LogLevel.Warn, "Aborted getting LastCheckedMailDate value process because server was not ready.");
                    return StatusCode(500, new Error { Message = "Beim Laden des LastCheckedMailDate values ist ein Fehler aufgetreten. Der Server war nicht bereit, die Anfrage zu verarbeiten." });
                }

                var user = _dossierControllerHelper.GetLicensesAndRights(authHeader);

                // Reads through the DI import history cache, while writes go through
                // _mailImportHistoryHelper, both here and after an import in Assign.
                var LastCheckedMailDate = DI.Resolve<IMailImportHistoryCache>().GetLastCheckedMailDate(user);

                return Ok(LastCheckedMailDate);
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Log(LogLevel.Error, e);
                return StatusCode(500, new Error { Message = "Beim Laden des LastCheckedMailDate values ist ein Fehler aufgetreten. " + e.Message });
            }
        }

        /// <summary>
        /// Lets the client set the last checked date directly; the body must bind to a DateTime.
        /// Assign updates the same value after each successful import.
        /// </summary>
        [HttpPost]
        [Route("v1/wmsmartmail/dossiers/updatelastcheckedmaildate")]
        public ActionResult UpdateLastCheckedMailDate([FromBody] DateTime lastCheckedMailDate, [FromHeader(Name = "Authorization")] string authHeader)
        {
            try
            {
                if (!_applicationServerService.ServerIsReady())
                {
                    DI.Resolve<ILogger>().Log(LogLevel.Warn, "Aborted updating LastCheckedMailDate value process because server was not ready.");
                    return StatusCode(500, new Error { Message = "Beim Updaten des LastCheckedMailDate values ist ein Fehler aufgetreten. Der Server war nicht bereit, die Anfrage zu verarbeiten." });
                }

                var user = _dossierControllerHelper.GetLicensesAndRights(authHeader);

                _mailImportHistoryHelper.UpdateLastCheckedMailDate(user, lastCheckedMailDate);
                return Ok();
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Log(LogLevel.Error, e);
                return StatusCode(500, new Error { Message = "Beim Updaten des LastCheckedMailDate values ist ein Fehler aufgetreten. " + e.Message });
            }
        }

        /// <summary>
        /// Returns notary prefixes only to users licensed for WinMacs notary dossiers.
        /// </summary>
        [HttpPost]
        [Route("v1/wmsmartmail/dossiers/notaryprefixes")]
        public ActionResult GetNotaryPrefixes([FromHeader(Name = "Authorization")] string authHeader)
        {
            try
            {
                if (!_applicationServerService.ServerIsReady())
                {
                    DI.Resolve<ILogger>().Log(LogLevel.Warn, "Aborted getting notary prefixes process because server was not ready.");
                    return StatusCode(500, new Error { Message = "Beim Laden der Notariatsnummern ist ein Fehler aufgetreten. Der Server war nicht bereit, die Anfrage zu verarbeiten." });
                }

                var user = _dossierControllerHelper.GetLicensesAndRights(authHeader);

                // An unlicensed user gets 401 with no body; this is a normal return, not an
                // exception, so nothing is logged.
                if (!user.LicensedWinMacsNotaryDossiers)
                {
                    return Unauthorized();
                }

                // Read from a static cache, so the prefixes do not depend on the user once the
                // license check has passed.
                var notaryPrefixes = Valrarix.Api.Caches.NotaryPrefixCache.GetNotaryPrefixes();

                return Ok(notaryPrefixes);
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Log(LogLevel.Error, e);
                return StatusCode(500, new Error { Message = "Beim Laden der Notariatsnummern ist ein Fehler aufgetreten. " + e.Message });
            }
        }

        /// <summary>
        /// Returns the register number separators chosen for this user.
        /// </summary>
        [HttpPost]
        [Route("v1/wmsmartmail/dossiers/register-number-separators")]
        public ActionResult GetRegisterNumberSeparators([FromHeader(Name = "Authorization")] string authHeader)
        {
            try
            {
                if (!_applicationServerService.ServerIsReady())
                {
                    DI.Resolve<ILogger>().Log(LogLevel.Warn, "Aborted getting register number separators process because server was not ready.");
                    return StatusCode(500, new Error { Message = "Beim Laden der Trennzeichen für Registernummern ist ein Fehler aufgetreten. Der Server war nicht bereit, die Anfrage zu verarbeiten." });
                }

                var user = _dossierControllerHelper.GetLicensesAndRights(authHeader);

                // Static call; the user object decides which separators are returned.
                var separators = RegisterNumberSeparatorService.GetSeparatorsForUser(user);

                return Ok(separators);
            }
            catch (Exception e)
            {
                DI.Resolve<ILogger>().Log(LogLevel.Error, e);
                return StatusCode(500, new Error { Message = "Beim Laden der Trennzeichen für Registernummern ist ein Fehler aufgetreten. " + e.Message });
            }
        }
    }
}
