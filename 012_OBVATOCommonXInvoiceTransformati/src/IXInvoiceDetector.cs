/*
 * Declares byte-array and Stream overloads of a yes/no XML check and an invoice check returning
 * CheckResult.
 */
using System;

namespace OBVATO.Common.XInvoice.Transformation
{
    public interface IXInvoiceDetector
    {
        bool IsXml(Byte[] inputBytes);
        CheckResult CheckXInvoice(Byte[] inputBytes);
        bool IsXml(System.IO.Stream stream);
        CheckResult CheckXInvoice(System.IO.Stream stream);
    }
}
