/*
 * Declares three HTML transformations, each as a byte-array overload returning the output bytes
 * and a Stream overload.
 */
using System.IO;

namespace OBVATO.Common.XInvoice.Transformation
{
    public interface IXInvoiceProcessor
    {
        byte[] TransformCrossIndustryToHtml(byte[] inputBytes);

        byte[] TransformUblInvoiceToHtml(byte[] inputBytes);


        byte[] TransformUblCreditnoteToHtml(byte[] inputBytes);


        /// <summary>
        /// Stream overloads return nothing; their HTML goes into the caller-supplied outputStream.
        /// </summary>
        public void TransformCrossIndustryToHtml(Stream xRechnungStream, Stream outputStream);

        public void TransformUblInvoiceToHtml(Stream xRechnungStream, Stream outputStream);

        public void TransformUblCreditnoteToHtml(Stream xRechnungStream, Stream outputStream);


    }
}
