/*
 * Builds the public entry points: first unpacks the embedded stylesheets into the local
 * application data folder, then hands that folder to the processor, whose transformations read the
 * stylesheet files from disk.
 */
using OBVATO.Common.XInvoice.Transformation;
using OBVATO.Common.XInvoice.Transformation.Implementation.Resources;

namespace OBVATO.Common.XInvoice.Transformation.Implementation.Start;

public static class XInvoiceInitializer
{
    public static Exports Initialize()
    {
        string pathToVisualizationXslts = EmbeddedResourceWriter.WriteResourcesToFilesystem();
        XInvoiceDetector xInvoiceDetector = new XInvoiceDetector();
        XInvoiceProcessor xInvoiceProcessor = new XInvoiceProcessor(pathToVisualizationXslts);
        return new Exports
        {
            Detector = xInvoiceDetector,
            Processor = xInvoiceProcessor
        };
    }
}
