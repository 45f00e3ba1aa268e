/*
 * Shows a single message with a symbol and colours chosen by its notification type, and hides it
 * again when the close button is clicked or HideNotification is called. ShowNotification
 * overwrites symbol, colours and text on each call, so a second message replaces the first instead
 * of stacking below it.
 */
using Valrarix.Aktenfinder.Enums;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Valrarix.Aktenfinder.UserControls
{
    /// <summary>
    /// Shows one message at a time, coloured by its type, until it is hidden or replaced.
    /// </summary>
    public partial class NotificationArea : UserControl
    {
        public NotificationArea()
        {
            InitializeComponent();
        }

        public void ShowNotification(string message, NotificationType notificationType)
        {
            string symbol, color, borderColor;
            // Success and Notice have their own look; every other value, Error included, falls to
            // the default branch and is shown as an error.
            switch (notificationType)
            {
                case NotificationType.Success:
                    symbol = Constants.NotificationArea_Success_Symbol;
                    color = Constants.Notification_Color_Success;
                    borderColor = Constants.Notification_Border_Color_Success;
                    break;
                case NotificationType.Notice:
                    symbol = Constants.NotificationArea_Notice_Symbol;
                    color = Constants.Notification_Color_Notice;
                    borderColor = Constants.Notification_Border_Color_Notice;
                    break;
                default:
                    symbol = Constants.NotificationArea_Error_Symbol;
                    color = Constants.Notification_Color_Error;
                    borderColor = Constants.Notification_Border_Color_Error;
                    break;
            }

            // The colour constants are strings, turned into brushes here once the branch has
            // chosen them.
            var brushConverter = new BrushConverter();
            border.Background = (Brush)brushConverter.ConvertFromString(color);
            border.BorderBrush = (Brush)brushConverter.ConvertFromString(borderColor);
            txtSymbol.Text = symbol;
            txtMessage.Text = message;
            // Made visible last, once symbol, colours and text are all set.
            Visibility = Visibility.Visible;
        }

        public void HideNotification()
        {
            // Collapsed rather than Hidden, so the area takes no space in the layout while no
            // message is shown.
            Visibility = Visibility.Collapsed;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            HideNotification();
        }
    }
}
