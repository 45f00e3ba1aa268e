/*
 * Theme choice: follow Office, or fixed light or dark.
 */
namespace Valrarix.Aktenfinder.Enums {
    public enum WmSmartmailTheme {
        Office,
        Light,
        Dark,
    }
}
