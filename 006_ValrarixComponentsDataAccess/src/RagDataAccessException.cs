/*
 * A data-access exception whose message constructor adds a prefix, so "x" becomes
 * "RagDataAccessException: x".
 */
using System;

namespace Valrarix.Components.DataAccess
{
    [Serializable]
    public class RagDataAccessException : Exception
    {
        #region Public Constructors

        public RagDataAccessException()
            : base()
        {
        }

        public RagDataAccessException(string errorMessage)
            : base("RagDataAccessException: " + errorMessage)
        {
        }

        #endregion Public Constructors
    }
}
