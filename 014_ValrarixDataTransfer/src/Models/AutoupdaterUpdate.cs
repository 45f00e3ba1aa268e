using System;

namespace Valrarix.DataTransfer.Models
{
    /// <summary>
    ///     The newest update package of the autoupdater.
    /// </summary>
    public class AutoupdaterUpdate
    {
        public byte[] Data { get; set; }

        public Version Version { get; set; }

        public string FileName { get; set; }
    }
}
