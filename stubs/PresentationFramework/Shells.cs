// Stand-in shells of WPF's window and control types (PresentationFramework). The add-in's windows
// and user controls derive from them or hold them in fields; under Mono, which has no WPF, these
// types must load when the DI container scans the add-in's assembly for modules. They have no
// members: nothing here is shown or drawn, and the add-in's windows are not opened under Mono.
namespace System.Windows
{
    public class Window { }
}

namespace System.Windows.Controls
{
    public class Border { }
    public class Button { }
    public class CheckBox { }
    public class ComboBox { }
    public class DatePicker { }
    public class Grid { }
    public class ItemCollection { }
    public class ListBox { }
    public class ListView { }
    public class PasswordBox { }
    public class ProgressBar { }
    public class RadioButton { }
    public class StackPanel { }
    public class TextBlock { }
    public class TextBox { }
    public class TreeView { }
    public class TreeViewItem { }
    public class UserControl { }
}

namespace System.Windows.Controls.Primitives
{
    public class Popup { }
}

namespace System.Windows.Markup
{
    public interface IStyleConnector
    {
        void Connect(int connectionId, object target);
    }
}
