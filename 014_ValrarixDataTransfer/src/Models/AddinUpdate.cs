using System;

namespace Valrarix.DataTransfer.Models
{
    /// <summary>
    ///     The newest update package of the Outlook add-in.
    /// </summary>
    public class AddinUpdate
    {
        public byte[] Data { get; set; }

        public Version Version { get; set; }

        public string FileName { get; set; }
    }
}
