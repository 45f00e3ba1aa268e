/*
 * Decides whether a byte array or seekable stream holds well-formed XML, and whether that XML
 * looks like an XRechnung invoice in CII syntax or a UBL invoice or credit note, reporting the
 * format and a short version. The byte-array overloads wrap the bytes in a MemoryStream and
 * delegate to the stream overloads. Both stream overloads rewind through ResetStream before
 * reading, so the caller's position is ignored and a non-seekable stream raises an exception.
 * CheckXInvoice tests the three root shapes in order and returns on the first match; otherwise it
 * returns a fresh CheckResult unchanged.
 */
using System;
using System.IO;
using System.Xml;
using OBVATO.Common.XInvoice.Transformation;

namespace OBVATO.Common.XInvoice.Transformation.Implementation.Start;

/// <summary>
/// XInvoice detector.
/// </summary>
public class XInvoiceDetector : IXInvoiceDetector
{
    /// <inheritdoc cref="IXInvoiceDetector.IsXml(byte[])"/>
    public bool IsXml(byte[] inputBytes)
    {
        using (MemoryStream stream = new MemoryStream(inputBytes))
        {
            return IsXml(stream);
        }
    }
    
    /// <inheritdoc cref="IXInvoiceDetector.CheckXInvoice(byte[])"/>
    public CheckResult CheckXInvoice(byte[] inputBytes)
    {
        using (MemoryStream stream = new MemoryStream(inputBytes))
        {
            return CheckXInvoice(stream);
        }
    }

    /// <inheritdoc cref="IXInvoiceDetector.IsXml(Stream)"/>
    public bool IsXml(Stream stream)
    {
        // Rewinding happens outside the try, so a non-seekable stream raises the general Exception
        // from ResetStream instead of returning false.
        ResetStream(stream);
        try
        {
            // The empty loop reads every node to the end, so a fault anywhere in the document is
            // found, not only one near the start; only XmlException is turned into false, and any
            // other exception propagates.
            using (XmlReader reader = XmlReader.Create(stream))
            {
                while (reader.Read());
            }
            return true;
        }
        catch (XmlException)
        {
            return false;
        }
    }
    
    /// <inheritdoc cref="IXInvoiceDetector.CheckXInvoice(Stream)"/>
    public CheckResult CheckXInvoice(Stream stream)
    {
        // Returned as is when no rule matches, so callers then see whatever defaults CheckResult
        // has.
        CheckResult result = new CheckResult();
        XmlDocument document = new XmlDocument();
        ResetStream(stream);
        // Load is not wrapped in a try, so malformed XML throws here instead of yielding a
        // negative result; IsXml can be called first to avoid that.
        document.Load(stream);
        XmlElement? root = document.DocumentElement;
        if (root == null)
        {
            return result;
        }
        XmlNamespaceManager namespaceManager = new XmlNamespaceManager(document.NameTable);
        // Name includes the prefix, so this branch is taken only when the root is written
        // literally as rsm:CrossIndustryInvoice; the same element under another or a default
        // prefix falls through. The test below also demands that rsm, ram and udt be declared on
        // the root element itself with exactly these URIs, and that all three child elements
        // exist.
        if (root.Name == "rsm:CrossIndustryInvoice")
        {
            //possibly X-Rechnung CII or RSM syntax, let's see...
            namespaceManager.AddNamespace("rsm", "urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100");
            namespaceManager.AddNamespace("ram", "urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100");
            namespaceManager.AddNamespace("udt", "urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100");
            if (root.HasAttribute("xmlns:rsm") && root.GetAttribute("xmlns:rsm") == "urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100" &&
                root.HasAttribute("xmlns:ram") && root.GetAttribute("xmlns:ram") == "urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100" &&
                root.HasAttribute("xmlns:udt") && root.GetAttribute("xmlns:udt") == "urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100" &&
                root.SelectSingleNode("rsm:ExchangedDocumentContext", namespaceManager) != null &&
                root.SelectSingleNode("rsm:ExchangedDocument", namespaceManager) != null &&
                root.SelectSingleNode("rsm:SupplyChainTradeTransaction", namespaceManager) != null)
            {
                //looks like it
                result.IsXInvoice = true;
                result.Format = "CII";
                result.Version = TransformVersionString(root.SelectSingleNode("rsm:ExchangedDocumentContext/ram:GuidelineSpecifiedDocumentContextParameter/ram:ID", namespaceManager)?.InnerText);
                return result;
            }
        }
        // LocalName ignores the prefix, so both a prefixed and an unprefixed Invoice root reach
        // this check; the cac and cbc declarations must still sit on the root element with these
        // exact URIs.
        if (root.LocalName == "Invoice")
        {
            //possibly UBL invoice
            namespaceManager.AddNamespace("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2");
            namespaceManager.AddNamespace("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");
            if (root.HasAttribute("xmlns:cac") && root.GetAttribute("xmlns:cac") == "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2" &&
                root.HasAttribute("xmlns:cbc") && root.GetAttribute("xmlns:cbc") == "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2" &&
                root.SelectSingleNode("cbc:CustomizationID", namespaceManager) != null &&
                root.SelectSingleNode("cac:AccountingSupplierParty", namespaceManager) != null)
            {
                //looks like it
                result.IsXInvoice = true;
                result.Format = "UBL-Invoice";
                // CustomizationID has just been proven to exist, so Version is always derived from
                // its text here.
                result.Version = TransformVersionString(root.SelectSingleNode("cbc:CustomizationID", namespaceManager)?.InnerText);
                return result;
            }
        }
        // Same test as for Invoice, differing only in the root name and the reported Format.
        if (root.LocalName == "CreditNote")
        {
            //possibly UBL creditnote
            namespaceManager.AddNamespace("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2");
            namespaceManager.AddNamespace("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");
            if (root.HasAttribute("xmlns:cac") && root.GetAttribute("xmlns:cac") == "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2" &&
                root.HasAttribute("xmlns:cbc") && root.GetAttribute("xmlns:cbc") == "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2" &&
                root.SelectSingleNode("cbc:CustomizationID", namespaceManager) != null &&
                root.SelectSingleNode("cac:AccountingSupplierParty", namespaceManager) != null)
            {
                //looks like it
                result.IsXInvoice = true;
                result.Format = "UBL-CreditNote";
                result.Version = TransformVersionString(root.SelectSingleNode("cbc:CustomizationID", namespaceManager)?.InnerText);
                return result;
            }
        }
        return result;
    }

    private static void ResetStream(Stream stream)
    {
        if (!stream.CanSeek)
        {
            throw new Exception("Stream must support seekink.");
        }
        stream.Position = 0;
    }
    
    /// <summary>
    /// Keeps only the last three characters, relying on the version sitting at the end of the
    /// identifier. Null becomes an empty string and anything shorter than three characters, such as
    /// "3", is returned unchanged; an ID ending in "3.0.2" would give "0.2".
    /// </summary>
    private string TransformVersionString(string? versionString)
    {
        if (versionString == null || versionString.Length < 3)
        {
            return versionString ?? string.Empty;
        }
        //versionString can be like "urn:cen.eu:en16931:2017#compliant#urn:xeinkauf.de:kosit:xrechnung_3.0", we're interested in the last three characters ("3.0" for example)
        return versionString.Substring(versionString.Length - 3);
    }
}
