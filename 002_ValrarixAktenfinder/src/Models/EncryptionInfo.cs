/*
 * Turns an attachment's EncryptionStatus into what the UI shows: a German label, a text color, a
 * tooltip, an icon and a lock flag. The password also sits here next to the status. Each property
 * is worked out again from EncryptionStatus on every read, and the brushes and URIs are new
 * objects each time.
 */
using System;
using System.Windows.Media;
using Valrarix.Aktenfinder.Enums;

namespace Valrarix.Aktenfinder.Models;

public class EncryptionInfo
{
    public EncryptionStatus EncryptionStatus { get; set; }

    /// <summary>
    /// Values that are not listed fall back to "Unbekannt", the same text as Unknown.
    /// </summary>
    public string EncryptionStatusMessage => EncryptionStatus switch
    {
        EncryptionStatus.Unknown => "Unbekannt",
        EncryptionStatus.Encrypted => "Verschlüsselt",
        EncryptionStatus.EncryptedAndUserChoseToNotUnlock => "Passwortschutz belassen",
        EncryptionStatus.NotEncrypted => "Nicht verschlüsselt",
        EncryptionStatus.EncryptedAndPasswordProvided => "Passwortschutz aufheben",
        _ => "Unbekannt"
    };

    /// <summary>
    /// Orange means unknown and red means locked. Both choices that resolve the encryption,
    /// unlocking with a password or keeping the protection, are shown in green like unencrypted
    /// files.
    /// </summary>
    public SolidColorBrush EncryptionStatusMessageForeground
    {
        get
        {
            return EncryptionStatus switch
            {
                EncryptionStatus.Unknown => new SolidColorBrush(Colors.Orange),
                EncryptionStatus.Encrypted => new SolidColorBrush(Colors.Red),
                EncryptionStatus.NotEncrypted => new SolidColorBrush(Colors.Green),
                EncryptionStatus.EncryptedAndPasswordProvided => new SolidColorBrush(Colors.Green),
                EncryptionStatus.EncryptedAndUserChoseToNotUnlock => new SolidColorBrush(Colors.Green),
                _ => new SolidColorBrush(Colors.Orange)
            };
        }
    }
    
    /// <summary>
    /// Unlisted values give an empty tooltip instead of the unknown text.
    /// </summary>
    public string Tooltip => EncryptionStatus switch
    {
        EncryptionStatus.Unknown => "Verschlüsselungstatus unbekannt.",
        EncryptionStatus.Encrypted => "Anhang ist verschlüsselt.",
        EncryptionStatus.EncryptedAndUserChoseToNotUnlock => "Anhang ist verschlüsselt und der Passwortschutz soll erhalten bleiben.",
        EncryptionStatus.NotEncrypted => "Anhang ist nicht verschlüsselt.",
        EncryptionStatus.EncryptedAndPasswordProvided => "Passwortschutz wurde aufgehoben.",
        _ => string.Empty
    };
    
    public Uri EncryptionStatusIcon { get => GetUriForEncryptionStatus(); }
    public string Password { get; set; }

    /// <summary>
    /// Unlike the other properties, an unlisted status throws ArgumentOutOfRangeException here
    /// instead of falling back. EncryptedAndUserChoseToNotUnlock keeps a locked icon, but colored
    /// green.
    /// </summary>
    private Uri GetUriForEncryptionStatus()
    {
        return EncryptionStatus switch
        {
            EncryptionStatus.Unknown => new Uri("pack://application:,,,/Valrarix.Aktenfinder;component/Resources/questionmark.png"),
            EncryptionStatus.Encrypted => new Uri("pack://application:,,,/Valrarix.Aktenfinder;component/Resources/lock_locked_red.png"),
            EncryptionStatus.NotEncrypted => new Uri("pack://application:,,,/Valrarix.Aktenfinder;component/Resources/lock_unlocked_green.png"),
            EncryptionStatus.EncryptedAndPasswordProvided => new Uri("pack://application:,,,/Valrarix.Aktenfinder;component/Resources/lock_unlocked_green.png"),
            EncryptionStatus.EncryptedAndUserChoseToNotUnlock => new Uri("pack://application:,,,/Valrarix.Aktenfinder;component/Resources/lock_locked_green.png"),
            _ => throw new ArgumentOutOfRangeException()
        };
    }
    
    /// <summary>
    /// Unknown counts as locked, so an attachment whose status is not yet known is treated like an
    /// encrypted one.
    /// </summary>
    public bool IsLocked =>
        EncryptionStatus is EncryptionStatus.Encrypted or EncryptionStatus.EncryptedAndUserChoseToNotUnlock or EncryptionStatus.Unknown;
}
