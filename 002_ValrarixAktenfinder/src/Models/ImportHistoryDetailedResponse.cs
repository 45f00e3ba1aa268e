/*
 * Backend answer mapping string keys to import histories. The error text falls back to the status
 * name.
 */
using System.Collections.Generic;
using System.Net;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Aktenfinder.Models;

public class ImportHistoryDetailedResponse
{
    public HttpStatusCode Status { get; set; }
    public Dictionary<string, ImportHistory> Result { get; set; }
    public Error Error { get; set; }

    public string GetErrorMessage()
    {
        return Error == null ? Status.ToString() : Error.Message;
    }
}
