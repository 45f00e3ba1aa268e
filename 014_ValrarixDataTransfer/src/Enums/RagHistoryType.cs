namespace Valrarix.DataTransfer.Enums
{
    /// <summary>
    ///     File type of a HistoriePlus entry, stored in its DateiType column.
    /// </summary>
    public enum RagHistoryType
    {
        DocWord,
        Pdf,
        Rtf,
        EmailFromAfaInfo,
        ScanMACS,
        XInvoice,
        Fremddaten
    }
}
