using Valrarix.DataTransfer.Enums;
using System;

namespace Valrarix.Api.Models.Mails;

/// <summary>
/// A mail imported into a dossier, as stored in the database.
/// </summary>
public class Mail
{
    /// <summary>
    /// Identifies the corresponding mail in the associated database.
    /// </summary>
    public Guid AutoRel { get; init; }
    /// <summary>
    /// Identifies the corresponding mail by its unique SHA has hash value.
    /// </summary>
    /// <remarks>
    /// Since this hash cannot be recalculated after some modifications of the mail have been done, 
    /// use <see cref="AutoRel"/> for unique identification in the database.
    /// </remarks>
    public string Hash { get; init; } = string.Empty;
    /// <summary>
    /// The date when the mail entry was imported, in UTC.
    /// </summary>
    public DateTime CreateDate { get; init; }
    /// <summary>
    /// The user who evokes the import of the mail entry.
    /// </summary>
    public string CreateUser { get; init; } = string.Empty;
    /// <summary>
    /// The fields below have no documented time zone, unlike CreateDate, which is UTC.
    /// </summary>
    public DateTime SentOn { get; init; }
    public string SenderName { get; init; } = string.Empty;
    public string Subject { get; init; } = string.Empty;
    public DateTime ReceivedTime { get; init; }
}
