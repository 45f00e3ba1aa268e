using System.ComponentModel;

namespace Valrarix.Aktenfinder.Enums {
    /// <summary>
    /// Notification kinds; each Description holds the lower-case string form.
    /// </summary>
    public enum NotificationType {
        [Description("error")]
        Error,

        [Description("notice")]
        Notice,

        [Description("success")]
        Success
    }
}
