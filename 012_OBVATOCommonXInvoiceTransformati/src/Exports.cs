/*
 * Groups one detector and one processor as settable properties; both start null.
 */
namespace OBVATO.Common.XInvoice.Transformation
{
    public class Exports
    {
        public IXInvoiceDetector Detector { get; set; }
        public IXInvoiceProcessor Processor { get; set; }
    }
}
