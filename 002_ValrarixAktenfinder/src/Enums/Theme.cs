/*
 * Two-value choice between a light and a dark theme.
 */
namespace Valrarix.Aktenfinder.Enums {
    public enum Theme {
        Light,
        Dark
    }
}
