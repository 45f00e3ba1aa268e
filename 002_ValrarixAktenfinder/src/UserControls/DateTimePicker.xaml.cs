using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Valrarix.Aktenfinder.Views.TransferDialog;

namespace Valrarix.Aktenfinder.UserControls
{
    /// <summary>
    /// A date picker with a time box (HH:mm). A change by the user is handed to the transfer
    /// dialog that holds the control; setting SelectedDate from code is not.
    /// </summary>
    public partial class DateTimePicker : UserControl
    {
        private const string TimeFormat = "HH:mm";
        private DateTime _selectedDate;
        private bool _isSettingFromCode;

        public DateTimePicker()
        {
            InitializeComponent();
        }

        public DateTime SelectedDate
        {
            get { return _selectedDate; }
            set
            {
                _selectedDate = value;
                _isSettingFromCode = true;
                datePicker.SelectedDate = value.Date;
                txtTime.Text = value.ToString(TimeFormat, CultureInfo.InvariantCulture);
                _isSettingFromCode = false;
            }
        }

        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isSettingFromCode || datePicker.SelectedDate == null) return;

            _selectedDate = datePicker.SelectedDate.Value.Date + _selectedDate.TimeOfDay;
            OnDateChanged();
        }

        private void Time_LostFocus(object sender, RoutedEventArgs e)
        {
            // An unreadable time is replaced by the last valid one.
            if (!DateTime.TryParseExact(txtTime.Text.Trim(), "H:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var time))
            {
                txtTime.Text = _selectedDate.ToString(TimeFormat, CultureInfo.InvariantCulture);
                return;
            }

            _selectedDate = _selectedDate.Date + time.TimeOfDay;
            OnDateChanged();
        }

        private void OnDateChanged()
        {
            (Window.GetWindow(this) as TransferDialogView)?.DateTimePicker_DateChanged(_selectedDate);
        }
    }
}
