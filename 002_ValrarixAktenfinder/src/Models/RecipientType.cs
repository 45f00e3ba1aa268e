/*
 * Mirrors Outlook's mail recipient types, so values cast directly to and from OlMailRecipientType.
 */
namespace Valrarix.Aktenfinder.Models {
    public enum RecipientType {
        To = Microsoft.Office.Interop.Outlook.OlMailRecipientType.olTo,
        CC = Microsoft.Office.Interop.Outlook.OlMailRecipientType.olCC,
        BCC = Microsoft.Office.Interop.Outlook.OlMailRecipientType.olBCC
    }
}
