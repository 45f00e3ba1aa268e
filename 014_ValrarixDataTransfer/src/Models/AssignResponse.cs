using System.Net;
using Valrarix.DataTransfer.Models.DTOs;

namespace Valrarix.DataTransfer.Models
{
    /// <summary>
    ///     Reply to an import; the client keeps the imported mail beside it.
    /// </summary>
    public class AssignResponse
    {
        public HttpStatusCode Status { get; set; }

        public Error Error { get; set; }

        public EmailDto Email { get; set; }
    }
}
