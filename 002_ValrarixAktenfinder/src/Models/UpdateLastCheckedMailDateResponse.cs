/*
 * Backend answer with only a status and an error. GetErrorMessage falls back to the status name,
 * such as "OK".
 */
using System.Net;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Aktenfinder.Models;

public class UpdateLastCheckedMailDateResponse
{
    public HttpStatusCode Status { get; set; }
    public Error Error { get; set; }
    
    public string GetErrorMessage()
    {
        return Error == null ? Status.ToString() : Error.Message;
    }
}
