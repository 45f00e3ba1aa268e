using Valrarix.Aktenfinder.Enums;

namespace Valrarix.Aktenfinder.Views.Settings
{
    /// <summary>
    /// The open-in-app combo lists the OpenInApp values (Never, UponRequest, Always). SettingsView
    /// checks the exe paths when either of these two is selected, that is whenever opening the
    /// dossier in the application is switched on.
    /// </summary>
    public enum OpenInAppType
    {
        WinMacs = OpenInApp.UponRequest,
        InsoMacs = OpenInApp.Always
    }
}
