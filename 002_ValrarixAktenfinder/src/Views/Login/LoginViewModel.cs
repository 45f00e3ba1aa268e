using System.ComponentModel;

namespace Valrarix.Aktenfinder.Views.Login;

/// <summary>
/// Login state of the add-in. One instance for the whole process; Lock keeps two logins with saved
/// credentials from running at the same time.
/// </summary>
public class LoginViewModel : INotifyPropertyChanged
{
    public static LoginViewModel Instance { get; } = new LoginViewModel();

    public static readonly object Lock = new object();

    private bool _isLoggedIn;

    public event PropertyChangedEventHandler PropertyChanged;

    public bool IsLoggedIn
    {
        get { return _isLoggedIn; }
        set
        {
            _isLoggedIn = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLoggedIn)));
        }
    }
}
