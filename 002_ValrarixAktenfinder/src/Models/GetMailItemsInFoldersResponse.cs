/*
 * Result of collecting Outlook mail items. Defaults are false, an empty list and an empty string.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;

namespace Valrarix.Aktenfinder.Models;

public sealed class GetMailItemsInFoldersResponse
{
    public bool IsSuccess { get; set; } = false;
    public List<MailItem> Result { get; set; } = new();
    public string Error { get; set; } = string.Empty;
}
