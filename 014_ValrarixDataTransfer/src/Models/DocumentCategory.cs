using System;

namespace Valrarix.DataTransfer.Models
{
    /// <summary>
    ///     A document category a mail can be filed under.
    /// </summary>
    public class DocumentCategory
    {
        public Guid Id { get; set; }

        public string Description { get; set; }

        public bool IsActive { get; set; }

        public int DefaultValue { get; set; }
    }
}
