/*
 * Exposes a POST endpoint at v1/wmdoku/mailboxes that returns mailbox addresses as a list of
 * strings. The action asks ApplicationServerService whether the server is ready, and only then
 * asks MailboxHelper for the list. Both failure paths return 500 with an Error body whose message
 * is German text for the caller. The exception path appends the exception message to that text.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using Valrarix.Api.Aktenfinder.Helpers;
using Valrarix.Components.DependencyInjection;
using Valrarix.DataTransfer.Models;
using System.Collections.Generic;

namespace Valrarix.Api.Controllers.WmDoku.v1;

[ApiController]
[ApiVersion("1")]
public class WmDokuController : ControllerBase
{
    private readonly ApplicationServerService _applicationServerService;
    private readonly MailboxHelper _mailboxHelper;

    /// <summary>
    /// The readonly fields are always null when the constructor starts, so each controller instance
    /// builds its own service and helper.
    /// </summary>
    public WmDokuController()
    {
        if (_applicationServerService == null)
        {
            _applicationServerService = new ApplicationServerService();
        }
        
        if (_mailboxHelper == null)
        {
            _mailboxHelper = new MailboxHelper();
        }
    }
    
    [HttpPost("v1/wmdoku/mailboxes")]
    public ActionResult<List<string>> Mailboxes()
    {
        try
        {
            if (!_applicationServerService.ServerIsReady())
            {
                DI.Resolve<NLog.ILogger>().Error("Aborted getting mailboxes process because server was not ready.");
                return StatusCode(500,
                    new Error()
                    {
                        Message = "Beim Auslesen der WM Doku Postfächer ist ein Fehler aufgetreten. Der Server war nicht bereit, die Anfrage zu verarbeiten."
                    });
            }

            List<string> emailAdresses = _mailboxHelper.GetAllMailboxes();
            return Ok(emailAdresses);
        }
        catch (Exception e)
        {
            DI.Resolve<NLog.ILogger>().Error(e);
            return StatusCode(500,
                new Error()
                {
                    Message = "Beim Auslesen der WM Doku Postfächer ist ein Fehler aufgetreten. " + e.Message
                });
        }
    }
}
