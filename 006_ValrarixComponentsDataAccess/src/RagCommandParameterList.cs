using Valrarix.Components.DataAccess.Interfaces;
using System.Collections.Generic;
using System.Data;

namespace Valrarix.Components.DataAccess
{
    /// <summary>
    /// Wir brauchen die Parameter Liste eigentlich, nur um Aliasnamen für die Parameter zu vergeben.
    /// </summary>
    class RagCommandParameterList : Dictionary<string, IDbDataParameter>, IRagCommandParameterList
    {
        /// <summary>
        /// Keys are alias names chosen for the parameters, each mapping to its provider parameter.
        /// </summary>
        public RagCommandParameterList()
            : base()
        { }
    }
}
