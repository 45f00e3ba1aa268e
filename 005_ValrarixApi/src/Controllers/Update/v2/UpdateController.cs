/*
 * Version 2 update controller with an empty body, so it serves no routes.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;

namespace Valrarix.Api.Controllers.Update.v2
{
    [ApiController]
    [ApiVersion("2")]
    public class UpdateController : ControllerBase
    {
    }
}
