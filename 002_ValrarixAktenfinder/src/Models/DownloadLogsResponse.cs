/*
 * Backend answer with log bytes. GetErrorMessage prefers Error.Message and falls back to the
 * status name.
 */
using System.Net;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Aktenfinder.Models;

public class DownloadLogsResponse
{
    public HttpStatusCode Status { get; set; }
    public byte[] Result { get; set; }
    public Error Error { get; set; }

    public string GetErrorMessage()
    {
        return Error == null ? Status.ToString() : Error.Message;
    }
}
