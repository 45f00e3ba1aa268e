/*
 * Declares an exception with the three common Exception constructors. Each is internal, so only
 * code in this assembly can create one.
 */
using System;

namespace MailAnalyzer.Smartmail.Exceptions
{
    class InvalidPrefixException : Exception
    {
        internal InvalidPrefixException()
        {
        }

        internal InvalidPrefixException(string message)
            : base(message)
        {
        }

        internal InvalidPrefixException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
