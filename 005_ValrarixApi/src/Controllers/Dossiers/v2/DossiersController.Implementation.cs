/*
 * Declares the version 2 dossiers controller, which defines no endpoints of its own.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;

namespace Valrarix.Api.Controllers.Dossiers.v2
{
    [ApiController]
    [ApiVersion("2")]
    public class DossiersController : ControllerBase
    {
    }
}
