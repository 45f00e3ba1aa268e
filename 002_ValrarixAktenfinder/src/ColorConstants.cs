/*
 * Holds paired dark-theme and light-theme colors for labels, panel backgrounds, inactive
 * selections and success or error text, so callers pick one value of each pair by the active
 * theme. Everything is created once, when the class is first touched.
 */
using System.Windows.Media;

namespace Valrarix.Aktenfinder
{
	public static class ColorConstants
	{
		public static readonly SolidColorBrush Label_Foreground_DarkTheme = new SolidColorBrush(Colors.White);
		public static readonly SolidColorBrush Label_Foreground_LightTheme = new SolidColorBrush(Colors.Black);
		/// <summary>
		/// BrushConverter.ConvertFrom parses the hex string and returns an object, hence the cast;
		/// a malformed string would throw during static initialization and make the whole class
		/// unusable.
		/// </summary>
		public static readonly SolidColorBrush Stackpanel_BackgroundColor_DarkTheme = (SolidColorBrush)new BrushConverter().ConvertFrom("#4c4f62");
		public static readonly SolidColorBrush Stackpanel_BackgroundColor_LightTheme = (SolidColorBrush)new BrushConverter().ConvertFrom("#ffffff");
		/// <summary>
		/// These two are Color values rather than brushes, so a caller that needs a brush must
		/// build one from them.
		/// </summary>
		public static Color InactiveSelectionHighlightBrushKey_DarkTheme = Color.FromRgb(42, 43, 52);
		public static Color InactiveSelectionHighlightBrushKey_LightTheme = Color.FromRgb(255, 255, 255);
		public static readonly SolidColorBrush InactiveSelection_BorderBrush_DarkTheme = (SolidColorBrush)new BrushConverter().ConvertFrom("#4c4f62");
		public static readonly SolidColorBrush InactiveSelection_BorderBrush_LightTheme = (SolidColorBrush)new BrushConverter().ConvertFrom("#aaaaaa");
		public static readonly SolidColorBrush Label_Foreground_Success_DarkTheme = new SolidColorBrush(Colors.MediumSpringGreen);
		public static readonly SolidColorBrush Label_Foreground_Success_LightTheme = new SolidColorBrush(Colors.Green);
		public static readonly SolidColorBrush Label_Foreground_Error_DarkTheme = new SolidColorBrush(Colors.Red);
		public static readonly SolidColorBrush Label_Foreground_Error_LightTheme = new SolidColorBrush(Colors.Red);
	}
}
