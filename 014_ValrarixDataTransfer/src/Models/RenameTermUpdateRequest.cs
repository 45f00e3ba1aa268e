using System.Collections.Generic;

namespace Valrarix.DataTransfer.Models
{
    /// <summary>
    ///     Replaces one rename term (search text and replacement) with another.
    /// </summary>
    public class RenameTermUpdateRequest
    {
        public KeyValuePair<string, string> OldKeyValuePair { get; set; }

        public KeyValuePair<string, string> NewKeyValuePair { get; set; }
    }
}
