/*
 * Backend answer carrying a password string. The error text falls back to the status name when
 * Error is null.
 */
using System.Net;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Aktenfinder.Models;

public class RagUserPasswordResponse
{
    public HttpStatusCode Status { get; set; }
    public string Result { get; set; }
    public Error Error { get; set; }

    public string GetErrorMessage()
    {
        return Error == null ? Status.ToString() : Error.Message;
    }
}
