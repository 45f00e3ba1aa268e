using System.Collections.Generic;
using System.Data;

namespace Valrarix.Components.DataAccess.Interfaces
{
    /// <summary>
    /// Parameters of a command keyed by their name without the ":" prefix.
    /// </summary>
    public interface IRagCommandParameterList : IDictionary<string, IDbDataParameter>
    {
    }
}
