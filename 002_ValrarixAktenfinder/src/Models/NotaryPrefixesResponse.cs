/*
 * Backend answer listing notary prefixes. GetErrorMessage returns Error.Message, or the status
 * name when Error is null.
 */
using System.Collections.Generic;
using System.Net;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Aktenfinder.Models;

public class NotaryPrefixesResponse
{
    public HttpStatusCode Status { get; set; }
    public List<string> Result { get; set; }
    public Error Error { get; set; }

    public string GetErrorMessage()
    {
        return Error == null ? Status.ToString() : Error.Message;
    }
}
