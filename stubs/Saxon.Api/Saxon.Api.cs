// Stand-in for Saxon-HE's .NET API (Saxon.Api), which is not served. It offers only the members
// OBVATO.Common.XInvoice.Transformation.Implementation calls and hands the work on to .NET's
// XslCompiledTransform, so it runs XSLT 1.0 stylesheets only.
using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;

namespace Saxon.Api
{
    public class Processor
    {
        public XsltCompiler NewXsltCompiler() => new XsltCompiler();

        public Serializer NewSerializer() => new Serializer();

        public DocumentBuilder NewDocumentBuilder() => new DocumentBuilder();
    }

    public class XsltCompiler
    {
        public Uri BaseUri { get; set; }

        public XsltExecutable Compile(Uri uri)
        {
            var transform = new XslCompiledTransform();
            // XsltSettings.Default keeps document() and embedded script off, so a stylesheet
            // calling document() fails here, where Saxon runs it; imports and includes still load
            // through the XmlUrlResolver, relative to the stylesheet's absolute URI.
            transform.Load((uri.IsAbsoluteUri || BaseUri == null ? uri : new Uri(BaseUri, uri)).AbsoluteUri, XsltSettings.Default, new XmlUrlResolver());
            return new XsltExecutable(transform);
        }
    }

    public class XsltExecutable
    {
        private readonly XslCompiledTransform _transform;

        internal XsltExecutable(XslCompiledTransform transform)
        {
            _transform = transform;
        }

        public Xslt30Transformer Load30() => new Xslt30Transformer(_transform);
    }

    public class Xslt30Transformer
    {
        private readonly XslCompiledTransform _transform;

        internal Xslt30Transformer(XslCompiledTransform transform)
        {
            _transform = transform;
        }

        /// <summary>
        /// XslCompiledTransform always uses the transformed document as the global context.
        /// </summary>
        public XdmNode GlobalContextItem { get; set; }

        public void ApplyTemplates(XdmNode selection, Serializer destination)
        {
            _transform.Transform(selection.Document, null, destination.OutputStream);
        }
    }

    public class Serializer
    {
        internal Stream OutputStream { get; private set; }

        public void SetOutputStream(Stream stream)
        {
            OutputStream = stream;
        }
    }

    public class DocumentBuilder
    {
        public XdmNode Build(XmlReader reader)
        {
            var document = new XmlDocument();
            document.Load(reader);
            return new XdmNode(document);
        }
    }

    public class XdmNode
    {
        internal XmlDocument Document { get; }

        internal XdmNode(XmlDocument document)
        {
            Document = document;
        }
    }
}
