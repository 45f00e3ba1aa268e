using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Properties;

namespace Valrarix.Aktenfinder.UI
{
	/// <summary>
	/// Colours the add-in's windows light or dark, as the user's theme setting (Office, light,
	/// dark) says; "Office" follows Office's own theme.
	/// </summary>
	internal static class ThemeHelper
	{
		/// <summary>
		/// Office's theme, as its options write it: 3 dark grey, 4 black; other values are light.
		/// </summary>
		private const string OfficeThemeKey = @"Software\Microsoft\Office\16.0\Common";

		public static Theme GetTheme()
		{
			switch ((WmSmartmailTheme)Settings.Default.Theme)
			{
				case WmSmartmailTheme.Dark:
					return Theme.Dark;
				case WmSmartmailTheme.Light:
					return Theme.Light;
				default:
					var officeTheme = GetOfficeTheme();
					return officeTheme == OfficeTheme.Darkgrey || officeTheme == OfficeTheme.Black ? Theme.Dark : Theme.Light;
			}
		}

		/// <summary>
		/// Light colours, so that the window is readable even if setting the theme fails.
		/// </summary>
		public static void SetFallback(Window window)
		{
			window.Background = ColorConstants.Stackpanel_BackgroundColor_LightTheme;
			window.Foreground = ColorConstants.Label_Foreground_LightTheme;
		}

		/// <summary>
		/// With setSelectionColors the selection of a list or tree that has lost the focus keeps
		/// the theme's colours.
		/// </summary>
		public static void SetTheme(Window window, bool setSelectionColors)
		{
			var isDark = GetTheme() == Theme.Dark;
			window.Background = isDark ? ColorConstants.Stackpanel_BackgroundColor_DarkTheme : ColorConstants.Stackpanel_BackgroundColor_LightTheme;
			window.Foreground = isDark ? ColorConstants.Label_Foreground_DarkTheme : ColorConstants.Label_Foreground_LightTheme;
			if (setSelectionColors)
			{
				window.Resources[SystemColors.InactiveSelectionHighlightBrushKey] = new SolidColorBrush(isDark ? ColorConstants.InactiveSelectionHighlightBrushKey_DarkTheme : ColorConstants.InactiveSelectionHighlightBrushKey_LightTheme);
				window.Resources[SystemColors.InactiveSelectionHighlightTextBrushKey] = window.Foreground;
			}
		}

		public static void SetBorder(Window window)
		{
			window.BorderBrush = GetTheme() == Theme.Dark ? ColorConstants.InactiveSelection_BorderBrush_DarkTheme : ColorConstants.InactiveSelection_BorderBrush_LightTheme;
			window.BorderThickness = new Thickness(1);
		}

		public static SolidColorBrush GetLabelColor(ImportStatus importStatus)
		{
			var isDark = GetTheme() == Theme.Dark;
			switch (importStatus)
			{
				case ImportStatus.Success:
					return isDark ? ColorConstants.Label_Foreground_Success_DarkTheme : ColorConstants.Label_Foreground_Success_LightTheme;
				case ImportStatus.Error:
					return isDark ? ColorConstants.Label_Foreground_Error_DarkTheme : ColorConstants.Label_Foreground_Error_LightTheme;
				default:
					return isDark ? ColorConstants.Label_Foreground_DarkTheme : ColorConstants.Label_Foreground_LightTheme;
			}
		}

		/// <summary>
		/// Office writes "UI Theme" as 0 colorful, 3 dark grey, 4 black, 5 white, 6 system setting;
		/// without the value Office is colorful.
		/// </summary>
		private static OfficeTheme GetOfficeTheme()
		{
			using (var key = Registry.CurrentUser.OpenSubKey(OfficeThemeKey))
			{
				switch (key?.GetValue("UI Theme") as int?)
				{
					case 3:
						return OfficeTheme.Darkgrey;
					case 4:
						return OfficeTheme.Black;
					case 5:
						return OfficeTheme.White;
					case 6:
						return OfficeTheme.SystemSetting;
					default:
						return OfficeTheme.Colorful;
				}
			}
		}
	}
}
