/*
 * Renders an invoice to HTML by chaining two XSLT stylesheets with Saxon: a format-specific sheet
 * first maps CII, UBL invoice or UBL credit note input into an intermediate XML document, then the
 * shared xrechnung-html.xsl sheet turns that into HTML. Each public method only picks the first
 * stylesheet name. The byte-array overloads wrap input and output in MemoryStreams and return the
 * written bytes; the stream overloads write straight into the caller's output stream. Stylesheets
 * are loaded from the folder given to the constructor, which must already hold the unpacked files.
 */
using System;
using System.IO;
using Saxon.Api;
using OBVATO.Common.XInvoice.Transformation;

namespace OBVATO.Common.XInvoice.Transformation.Implementation.Start;

internal class XInvoiceProcessor : IXInvoiceProcessor
{
    /// <summary>
    /// Root folder supplied by XInvoiceInitializer; TransformTwoSteps appends the fixed subfolder
    /// to it.
    /// </summary>
    private readonly string mMainFolder;

    internal XInvoiceProcessor(string mainFolder)
    {
        mMainFolder = mainFolder;
    }

    /// <inheritdoc cref="IXInvoiceProcessor.TransformCrossIndustryToHtml(byte[])"/>
    public byte[] TransformCrossIndustryToHtml(byte[] inputBytes)
    {
        return TransformTwoSteps(inputBytes, "cii-xr.xsl", "xrechnung-html.xsl");
    }

    /// <inheritdoc cref="IXInvoiceProcessor.TransformUblInvoiceToHtml(byte[])"/>
    public byte[] TransformUblInvoiceToHtml(byte[] inputBytes)
    {
        return TransformTwoSteps(inputBytes, "ubl-invoice-xr.xsl", "xrechnung-html.xsl");
    }

    /// <inheritdoc cref="IXInvoiceProcessor.TransformUblCreditnoteToHtml(byte[])"/>
    public byte[] TransformUblCreditnoteToHtml(byte[] inputBytes)
    {
        return TransformTwoSteps(inputBytes, "ubl-creditnote-xr.xsl", "xrechnung-html.xsl");
    }

    /// <inheritdoc cref="IXInvoiceProcessor.TransformCrossIndustryToHtml(Stream,Stream)"/>
    public void TransformCrossIndustryToHtml(Stream xRechnungStream, Stream outputStream)
    {
        TransformTwoSteps(xRechnungStream, outputStream, "cii-xr.xsl", "xrechnung-html.xsl");
    }

    /// <inheritdoc cref="IXInvoiceProcessor.TransformUblInvoiceToHtml(Stream,Stream)"/>
    public void TransformUblInvoiceToHtml(Stream xRechnungStream, Stream outputStream)
    {
        TransformTwoSteps(xRechnungStream, outputStream, "ubl-invoice-xr.xsl", "xrechnung-html.xsl");
    }

    /// <inheritdoc cref="IXInvoiceProcessor.TransformUblCreditnoteToHtml(Stream,Stream)"/>
    public void TransformUblCreditnoteToHtml(Stream xRechnungStream, Stream outputStream)
    {
        TransformTwoSteps(xRechnungStream, outputStream, "ubl-creditnote-xr.xsl", "xrechnung-html.xsl");
    }

    private byte[] TransformTwoSteps(byte[] inputBytes, string xslFile1, string xslFile2)
    {
        using (MemoryStream inputStream = new MemoryStream(inputBytes))
        {
            using (MemoryStream outputStream = new MemoryStream())
            {
                TransformTwoSteps(inputStream, outputStream, xslFile1, xslFile2);
                // ToArray copies the whole written buffer regardless of where the stream position
                // ended.
                return outputStream.ToArray();
            }
        }
    }

    private void TransformTwoSteps(Stream xRechnungStream, Stream outputStream, string xslFile1, string xslFile2)
    {
        // A new Processor and compiler are created on every call and both stylesheets are compiled
        // again each time, so no Saxon state carries over between calls.
        Processor processor = new Processor();
        XsltCompiler compiler = processor.NewXsltCompiler();
        // The stylesheets are expected under this fixed subfolder of the unpacked resources.
        string visualizationFolder = Path.Combine(mMainFolder, "V3_0_2", "Visualization");
        compiler.BaseUri = new Uri(visualizationFolder);
        // The first step's result is buffered entirely in memory before the second stylesheet
        // runs.
        using (MemoryStream intermediateStream = new MemoryStream())
        {
            TransformToOutputStream(xRechnungStream, intermediateStream, compiler, processor, new Uri(Path.Combine(visualizationFolder, xslFile1)));
            // Rewinds the buffer the first step just wrote so the second step reads it from the
            // start; ResetStream in TransformToOutputStream repeats this.
            intermediateStream.Seek(0, SeekOrigin.Begin);
            TransformToOutputStream(intermediateStream, outputStream, compiler, processor, new Uri(Path.Combine(visualizationFolder, xslFile2)));
        }
    }

    private static void TransformToOutputStream(Stream xRechnungStream, Stream outputStream, XsltCompiler compiler, Processor processor, Uri xsltFile)
    {
        // Input is always read from position 0, so the caller's stream must be seekable and its
        // current position is ignored.
        ResetStream(xRechnungStream);
        Xslt30Transformer transformer = compiler
            .Compile(xsltFile)
            .Load30();

        Serializer serializer = processor.NewSerializer();
        serializer.SetOutputStream(outputStream);

        //create XdmNode from the input stream
        System.Xml.XmlTextReader inputReader = new System.Xml.XmlTextReader(xRechnungStream) { XmlResolver = null };
        XdmNode input = processor
            .NewDocumentBuilder()
            .Build(inputReader);
        // Setting the global context item lets global variables and parameters in the stylesheet
        // refer to the input document; ApplyTemplates then starts matching at the document node
        // and serializes the result into the output stream.
        transformer.GlobalContextItem = input;

        transformer.ApplyTemplates(input, serializer);
    }

    private static void ResetStream(Stream stream)
    {
        if (!stream.CanSeek)
        {
            throw new Exception("Stream must support seekink.");
        }
        stream.Position = 0;
    }
}
