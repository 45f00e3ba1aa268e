/*
 * Backend answer to a version query: HTTP status, the Version found, and error.
 */
using System;
using System.Net;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Aktenfinder.Models;

public class AutoupdaterVersionResponse
{
    public HttpStatusCode Status { get; set; }
    public Version Result { get; set; }
    public Error Error { get; set; }
}
