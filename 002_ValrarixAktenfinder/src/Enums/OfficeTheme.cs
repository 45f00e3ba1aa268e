/*
 * Office colour themes, plus following the system setting.
 */
namespace Valrarix.Aktenfinder.Enums {
    public enum OfficeTheme {
        Colorful,
        Darkgrey,
        Black,
        White,
        SystemSetting,
    }
}
