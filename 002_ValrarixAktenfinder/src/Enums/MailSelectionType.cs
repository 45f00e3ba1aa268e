/*
 * Whether the work covers the opened mail or the selected mails.
 */
namespace Valrarix.Aktenfinder.Enums {
    public enum MailSelectionType
    {
        Unknown,
        OpenedMail,
        SelectedMails
    }
}
