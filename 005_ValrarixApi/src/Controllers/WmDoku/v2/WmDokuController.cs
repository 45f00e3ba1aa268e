/*
 * Version 2 controller for WM Doku; it declares no actions yet.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;

namespace Valrarix.Api.Controllers.WmDoku.v2;

[ApiController]
[ApiVersion("2")]
public class WmDokuController : ControllerBase
{
}
