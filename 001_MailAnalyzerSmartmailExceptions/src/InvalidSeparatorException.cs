/*
 * Declares an exception with the three common Exception constructors. All are internal, so only
 * this assembly can create one.
 */
using System;

namespace MailAnalyzer.Smartmail.Exceptions
{
    class InvalidSeparatorException : Exception
    {
        internal InvalidSeparatorException()
        {
        }

        internal InvalidSeparatorException(string message)
            : base(message)
        {
        }

        internal InvalidSeparatorException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
