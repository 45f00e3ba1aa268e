// Stand-in shells of WPF's event, image and visibility types (PresentationCore) that the add-in's
// windows and view models hold in fields; under Mono, which has no WPF, these types must load when
// the DI container scans the add-in's assembly for modules. Visibility keeps WPF's values.
namespace System.Windows
{
    public class RoutedEventArgs : EventArgs { }

    public enum Visibility
    {
        Visible = 0,
        Hidden = 1,
        Collapsed = 2
    }
}

namespace System.Windows.Input
{
    public class KeyEventArgs : RoutedEventArgs { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource { }
}
