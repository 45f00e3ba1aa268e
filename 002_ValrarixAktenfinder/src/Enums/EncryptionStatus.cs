/*
 * States of encryption and whether the user gave a password.
 */
namespace Valrarix.Aktenfinder.Enums {
    public enum EncryptionStatus
    {
        Unknown,
        NotEncrypted,
        Encrypted,
        EncryptedAndPasswordProvided,
        EncryptedAndUserChoseToNotUnlock,
    }
}
