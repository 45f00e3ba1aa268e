/*
 * Tests the XInvoice detector and processor that XInvoiceInitializer builds. It uses one CII
 * invoice and one UBL template, filled in once as an invoice and once as a credit note. The
 * detector must name the format and version, and report plain XML and CII whose namespaces are not
 * all on the root as no XInvoice. It must also tell non-XML apart. The processor must render each
 * invoice as HTML showing its number, date, parties, item and total.
 */
using System;
using System.IO;
using System.Text;
using OBVATO.Common.XInvoice.Transformation;
using OBVATO.Common.XInvoice.Transformation.Implementation.Start;
using Xunit;

namespace OBVATO.Common.XInvoice.Transformation.Implementation.Tests
{
    public class XInvoiceTests
    {
        /// <summary>
        /// An XRechnung 3.0 CII invoice with one line of two hours for 200.00 and 238.00 EUR due;
        /// all three namespaces are declared on the root element, which the namespace test undoes
        /// for udt.
        /// </summary>
        private const string Cii =
            "<rsm:CrossIndustryInvoice xmlns:rsm=\"urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100\" xmlns:ram=\"urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100\" xmlns:udt=\"urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100\">" +
            "<rsm:ExchangedDocumentContext><ram:GuidelineSpecifiedDocumentContextParameter><ram:ID>urn:cen.eu:en16931:2017#compliant#urn:xeinkauf.de:kosit:xrechnung_3.0</ram:ID></ram:GuidelineSpecifiedDocumentContextParameter></rsm:ExchangedDocumentContext>" +
            "<rsm:ExchangedDocument><ram:ID>CII-4711</ram:ID><ram:IssueDateTime><udt:DateTimeString format=\"102\">20240115</udt:DateTimeString></ram:IssueDateTime></rsm:ExchangedDocument>" +
            "<rsm:SupplyChainTradeTransaction><ram:IncludedSupplyChainTradeLineItem><ram:AssociatedDocumentLineDocument><ram:LineID>1</ram:LineID></ram:AssociatedDocumentLineDocument><ram:SpecifiedTradeProduct><ram:Name>Beratung</ram:Name></ram:SpecifiedTradeProduct>" +
            "<ram:SpecifiedLineTradeDelivery><ram:BilledQuantity unitCode=\"HUR\">2</ram:BilledQuantity></ram:SpecifiedLineTradeDelivery><ram:SpecifiedLineTradeSettlement><ram:SpecifiedTradeSettlementLineMonetarySummation><ram:LineTotalAmount>200.00</ram:LineTotalAmount></ram:SpecifiedTradeSettlementLineMonetarySummation></ram:SpecifiedLineTradeSettlement></ram:IncludedSupplyChainTradeLineItem>" +
            "<ram:ApplicableHeaderTradeAgreement><ram:SellerTradeParty><ram:Name>Kanzlei Muster</ram:Name></ram:SellerTradeParty><ram:BuyerTradeParty><ram:Name>Firma Beispiel</ram:Name></ram:BuyerTradeParty></ram:ApplicableHeaderTradeAgreement>" +
            "<ram:ApplicableHeaderTradeSettlement><ram:InvoiceCurrencyCode>EUR</ram:InvoiceCurrencyCode><ram:SpecifiedTradeSettlementHeaderMonetarySummation><ram:DuePayableAmount>238.00</ram:DuePayableAmount></ram:SpecifiedTradeSettlementHeaderMonetarySummation></ram:ApplicableHeaderTradeSettlement>" +
            "</rsm:SupplyChainTradeTransaction></rsm:CrossIndustryInvoice>";

        /// <summary>
        /// Template for both UBL documents: {0} is the root and line element name (Invoice or
        /// CreditNote), {1} the document number and {2} the quantity prefix, giving
        /// InvoicedQuantity or CreditedQuantity; the version in CustomizationID is 2.3.
        /// </summary>
        private const string Ubl =
            "<{0} xmlns=\"urn:oasis:names:specification:ubl:schema:xsd:{0}-2\" xmlns:cac=\"urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2\" xmlns:cbc=\"urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2\">" +
            "<cbc:CustomizationID>urn:cen.eu:en16931:2017#compliant#urn:xeinkauf.de:kosit:xrechnung_2.3</cbc:CustomizationID><cbc:ID>{1}</cbc:ID><cbc:IssueDate>2024-01-15</cbc:IssueDate><cbc:DocumentCurrencyCode>EUR</cbc:DocumentCurrencyCode>" +
            "<cac:AccountingSupplierParty><cac:Party><cac:PartyLegalEntity><cbc:RegistrationName>Kanzlei Muster</cbc:RegistrationName></cac:PartyLegalEntity></cac:Party></cac:AccountingSupplierParty>" +
            "<cac:AccountingCustomerParty><cac:Party><cac:PartyLegalEntity><cbc:RegistrationName>Firma Beispiel</cbc:RegistrationName></cac:PartyLegalEntity></cac:Party></cac:AccountingCustomerParty>" +
            "<cac:LegalMonetaryTotal><cbc:PayableAmount currencyID=\"EUR\">238.00</cbc:PayableAmount></cac:LegalMonetaryTotal>" +
            "<cac:{0}Line><cbc:ID>1</cbc:ID><cbc:{2}Quantity unitCode=\"HUR\">2</cbc:{2}Quantity><cbc:LineExtensionAmount currencyID=\"EUR\">200.00</cbc:LineExtensionAmount><cac:Item><cbc:Name>Beratung</cbc:Name></cac:Item></cac:{0}Line>" +
            "</{0}>";

        private static readonly string UblInvoice = string.Format(Ubl, "Invoice", "UBL-0815", "Invoiced");

        private static readonly string UblCreditNote = string.Format(Ubl, "CreditNote", "GS-0042", "Credited");

        /// <summary>
        /// Runs once before the first test of the class, so every initializer built here writes
        /// into the same new temporary folder.
        /// </summary>
        static XInvoiceTests()
        {
            // The stylesheets are written to a folder of their own, not to the user's
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "xinvoice-" + Guid.NewGuid().ToString("N"))).FullName);
        }

        [Theory]
        [InlineData("cii", true, "CII", "3.0")]
        [InlineData("ubl-invoice", true, "UBL-Invoice", "2.3")]
        [InlineData("ubl-creditnote", true, "UBL-CreditNote", "2.3")]
        [InlineData("other", false, null, null)]
        public void CheckXInvoiceTellsTheFormatAndVersion(string kind, bool isXInvoice, string format, string version)
        {
            // The fourth case is well-formed XML without namespaces, so IsXml holds while
            // CheckXInvoice finds no XInvoice and leaves format and version null.
            var xml = kind switch
            {
                "cii" => Cii,
                "ubl-invoice" => UblInvoice,
                "ubl-creditnote" => UblCreditNote,
                _ => "<Invoice><ID>1</ID></Invoice>"
            };
            var detector = XInvoiceInitializer.Initialize().Detector;
            var bytes = Encoding.UTF8.GetBytes(xml);

            var result = detector.CheckXInvoice(bytes);

            Assert.True(detector.IsXml(bytes));
            // The expected version matches the number after xrechnung_ in the document's guideline
            // or customization ID: 3.0 for the CII, 2.3 for both UBL documents.
            Assert.Equal((isXInvoice, format, version), (result.IsXInvoice, result.Format, result.Version));
        }

        [Fact]
        public void IsXmlIsFalseForAPdfAndCheckXInvoiceThrows()
        {
            var detector = XInvoiceInitializer.Initialize().Detector;
            var bytes = Encoding.ASCII.GetBytes("%PDF-1.7 not xml");

            // IsXml is the check to make first, since CheckXInvoice does not return a negative
            // result for non-XML but throws an XmlException.
            Assert.False(detector.IsXml(bytes));
            Assert.ThrowsAny<System.Xml.XmlException>(() => detector.CheckXInvoice(bytes));
        }

        [Fact]
        public void CiiWithoutAllNamespacesOnTheRootIsNoXInvoice()
        {
            // Moves only the udt declaration from the root to the one element that uses it; the
            // XML means the same, yet the detector must report no XInvoice.
            var xml = Cii.Replace(" xmlns:udt=\"urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100\">", ">")
                .Replace("<ram:IssueDateTime>", "<ram:IssueDateTime xmlns:udt=\"urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100\">");

            Assert.False(XInvoiceInitializer.Initialize().Detector.CheckXInvoice(Encoding.UTF8.GetBytes(xml)).IsXInvoice);
        }

        [Theory]
        [InlineData("cii", "CII-4711")]
        [InlineData("ubl-invoice", "UBL-0815")]
        [InlineData("ubl-creditnote", "GS-0042")]
        public void TransformToHtmlShowsTheInvoice(string kind, string number)
        {
            IXInvoiceProcessor processor = XInvoiceInitializer.Initialize().Processor;

            // Each kind goes to its own transform method of the interface; the credit note takes
            // the default branch.
            var html = Encoding.UTF8.GetString(kind switch
            {
                "cii" => processor.TransformCrossIndustryToHtml(Encoding.UTF8.GetBytes(Cii)),
                "ubl-invoice" => processor.TransformUblInvoiceToHtml(Encoding.UTF8.GetBytes(UblInvoice)),
                _ => processor.TransformUblCreditnoteToHtml(Encoding.UTF8.GetBytes(UblCreditNote))
            });

            Assert.Contains("<html>", html);
            Assert.Contains("<h1>Rechnung " + number + "</h1>", html);
            // The CII date is given as 20240115 in format 102, so the HTML must show it
            // reformatted; the UBL date already has this form.
            Assert.Contains("<td>2024-01-15</td>", html);
            Assert.Contains("<td>Kanzlei Muster</td>", html);
            Assert.Contains("<td>Firma Beispiel</td>", html);
            Assert.Contains("<td>Beratung</td>", html);
            // 238.00 is the due or payable amount, not the 200.00 line total, with the currency
            // appended.
            Assert.Contains("238.00 EUR", html);
        }
    }
}
