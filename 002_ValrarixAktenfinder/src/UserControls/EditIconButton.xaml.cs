/*
 * Wraps a XAML-defined button in a user control and re-raises its routed click as the plain
 * OnClick event, with the control itself as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Valrarix.Aktenfinder.UserControls
{
    public partial class EditIconButton : UserControl
    {
        public event EventHandler OnClick;

        public EditIconButton()
        {
            InitializeComponent();
        }

        private void OnClickEvent(object sender, RoutedEventArgs routedEventArgs)
        {
            OnClick?.Invoke(this, routedEventArgs);
        }
    }
}
