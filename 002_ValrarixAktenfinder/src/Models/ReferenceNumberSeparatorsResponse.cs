/*
 * Backend answer listing reference-number separator characters. GetErrorMessage uses
 * Error.Message, or else the status name.
 */
using System.Collections.Generic;
using System.Net;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Aktenfinder.Models;

public class ReferenceNumberSeparatorsResponse
{
    public HttpStatusCode Status { get; set; }
    public List<char> Result { get; set; }
    public Error Error { get; set; }

    public string GetErrorMessage()
    {
        return Error == null ? Status.ToString() : Error.Message;
    }
}
