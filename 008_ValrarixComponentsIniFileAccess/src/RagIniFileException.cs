/*
 * Exception for ini configuration errors; its message gets the class name as a prefix.
 */
using System;

namespace Valrarix.Components.IniFileAccess
{

    [Serializable]
    public class RagIniFileException : Exception
    {
        public RagIniFileException() { }

        public RagIniFileException(string errorMessage)
          : base("RagIniFileException: " + errorMessage)
        {
        }
    }
}
