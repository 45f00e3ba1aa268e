/*
 * Version 2 system controller; its class body declares no endpoints.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;

namespace Valrarix.Api.Controllers.System.v2
{
    [ApiController]
    [ApiVersion("2")]
    public class SystemController : ControllerBase
    {
    }
}
