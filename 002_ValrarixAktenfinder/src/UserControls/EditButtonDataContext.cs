/*
 * Exposes two values for binding on an edit button: whether the current theme is dark, re-read on
 * each access, and a fixed dialog title string.
 */
using Valrarix.Aktenfinder.Api;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Tools;
using Valrarix.Aktenfinder.UI;
using Valrarix.Components.DependencyInjection;

namespace Valrarix.Aktenfinder.UserControls
{
    public class EditButtonDataContext
    {
        public bool IsDarkMode => ThemeHelper.GetTheme() == Theme.Dark;
        public string DialogTitle => "WM Smartmail - Umbenennen";
    }
}
