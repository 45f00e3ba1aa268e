/*
 * Version 1 keep-alive: a POST that does no work and always answers 200 OK with an empty body.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;

namespace Valrarix.Api.Controllers.System.v1
{
    [ApiController]
    [ApiVersion("1")]
    public class SystemController : ControllerBase
    {
        [HttpPost("v1/wmsmartmail/keepalive")]
        public ActionResult KeepAlive()
        {
            return Ok();
        }
    }
}
