// Stand-in for WPF's MessageBox (PresentationFramework), which the add-in's non-UI code calls to
// tell the user of a failure. Without a screen the message goes to the standard error output, and
// the box counts as confirmed.
using System;

namespace System.Windows
{
    public enum MessageBoxResult
    {
        None = 0,
        OK = 1
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            Console.Error.WriteLine($"{caption}: {messageBoxText}");
            return MessageBoxResult.OK;
        }
    }
}
