/*
 * Declares an empty version-2 API controller that currently exposes no endpoints.
 */
using Microsoft.AspNetCore.Authorization;
using Asp.Versioning;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;

namespace Valrarix.Api.Controllers.Authentication.v2
{
    [ApiController]
    [ApiVersion("2")]
    public class AuthenticationController : ControllerBase
    {
    }
}
