/*
 * Backend answer with a nullable last-checked mail date. The error text falls back to the status
 * name, e.g. "NotFound".
 */
using System;
using System.Net;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Aktenfinder.Models;

public class GetLastCheckedMailDateResponse
{
    public HttpStatusCode Status { get; set; }
    public DateTime? Result { get; set; }
    public Error Error { get; set; }
    
    public string GetErrorMessage()
    {
        return Error == null ? Status.ToString() : Error.Message;
    }
}
