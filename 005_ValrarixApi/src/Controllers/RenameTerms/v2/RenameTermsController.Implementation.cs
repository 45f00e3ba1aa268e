/*
 * Version 2 rename terms controller; it declares no actions of its own.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;

namespace Valrarix.Api.Controllers.RenameTerms.v2
{
    [ApiController]
    [ApiVersion("2")]
    public class RenameTermsController : ControllerBase
    {
    }
}
