/*
 * Custom exception type carrying a message and, optionally, the exception that caused it.
 */
using System;

namespace Valrarix.Aktenfinder.Models
{
    public class ExceptionFileConvert : Exception
    {
        public ExceptionFileConvert(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException, so its details and stack trace stay
        /// available.
        /// </summary>
        public ExceptionFileConvert(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
