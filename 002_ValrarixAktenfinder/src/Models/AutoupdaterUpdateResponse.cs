/*
 * Backend answer to an update request: HTTP status, update payload and error.
 */
using System.Net;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Aktenfinder.Models;

public class AutoupdaterUpdateResponse
{
    public HttpStatusCode Status { get; set; }
    public AutoupdaterUpdate Result { get; set; }
    public Error Error { get; set; }
}
