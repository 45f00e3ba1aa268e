// Stand-in for AdonisUI (AdonisUI.Controls.AdonisWindow), which is not served: the add-in's windows
// derive from it, and a plain WPF window gives them all they use of it.
using System.Windows;

namespace AdonisUI.Controls
{
    public class AdonisWindow : Window
    {
    }
}
