using System;

namespace OBVATO.Common.XInvoice.Transformation
{
    /// <summary>
    /// Result of an e-invoice check; Format and Version are strings and carry no default value.
    /// </summary>
    public class CheckResult
    {
        /// <summary>
        ///  is a bool which is true if the file is a ZUGFeRD-XML-File , otherwise false.
        /// </summary>
        public bool IsXInvoice { get; set; }

        /// <summary>
        /// is the name of the format (and the root tag) of the file.
        /// </summary>
        public String Format { get; set; }

        /// <summary>
        /// is the version of the file.
        /// </summary>
        public String Version { get; set; }
    }
}
