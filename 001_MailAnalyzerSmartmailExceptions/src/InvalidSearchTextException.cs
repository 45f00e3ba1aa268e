/*
 * Declares an exception whose Message is fixed, so message text given to a constructor is not what
 * callers read from Message.
 */
using System;

namespace MailAnalyzer.Smartmail.Exceptions
{
    class InvalidSearchTextException : Exception
    {
        internal InvalidSearchTextException()
        {
        }

        internal InvalidSearchTextException(string message)
            : base(message)
        {
        }

        internal InvalidSearchTextException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Returns this text whichever constructor built the instance, including an empty one.
        /// </summary>
        public override string Message
        {
            get { return "Search text cannot be null, empty or white spaces."; }
        }
    }
}
