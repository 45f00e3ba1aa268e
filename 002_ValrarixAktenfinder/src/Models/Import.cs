using Valrarix.DataTransfer.Models;
using Valrarix.DataTransfer.Models.DTOs;

namespace Valrarix.Aktenfinder.Models;

/// <summary>
///     Used for caching imports.
/// </summary>
public class Import
{
    /// <summary>
    /// Pairs the request sent with the server's response.
    /// </summary>
    public AssignDto Request { get; set; }
    public AssignResponse Response { get; set; }
}
