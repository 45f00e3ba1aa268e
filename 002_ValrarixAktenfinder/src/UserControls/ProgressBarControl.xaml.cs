using System.Windows;
using System.Windows.Controls;

namespace Valrarix.Aktenfinder.UserControls
{
    /// <summary>
    /// A text above a progress bar. Without a value the bar runs indeterminate; a value is a
    /// fraction from 0 to 1.
    /// </summary>
    public partial class ProgressBarControl : UserControl
    {
        public ProgressBarControl()
        {
            InitializeComponent();
        }

        public void Show(string text)
        {
            txtText.Text = text;
            progressBar.IsIndeterminate = true;
            Visibility = Visibility.Visible;
        }

        public void Show(string text, double value)
        {
            txtText.Text = text;
            // ConvertProgressUpdater gives NaN while nothing is counted yet; the bar then runs
            // indeterminate, since a ProgressBar refuses NaN as its value.
            progressBar.IsIndeterminate = double.IsNaN(value);
            if (!progressBar.IsIndeterminate)
            {
                progressBar.Value = value;
            }
            Visibility = Visibility.Visible;
        }

        public void Hide()
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
