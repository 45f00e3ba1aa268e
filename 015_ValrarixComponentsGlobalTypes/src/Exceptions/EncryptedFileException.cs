using System;

namespace Valrarix.Components.GlobalTypes.Exceptions
{
    /// <summary>
    ///     Thrown when a file is protected by a password that is missing or wrong.
    /// </summary>
    public class EncryptedFileException : Exception
    {
        public EncryptedFileException(string message) : base(message)
        {
        }
    }
}
