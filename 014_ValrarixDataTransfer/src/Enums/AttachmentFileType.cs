namespace Valrarix.DataTransfer.Enums
{
    /// <summary>
    ///     File type of a mail attachment. Spellings of one type are aliases; 0 is no type.
    /// </summary>
    public enum AttachmentFileType
    {
        Pdf = 1,
        Bmp,
        Jpg,
        Png,
        Tiff,
        Gif,
        Doc,
        Docx,
        Rtf,
        Txt,
        Msg,
        Xml,
        Html,
        MsOffice,

        PDF = Pdf,
        BMP = Bmp,
        JPG = Jpg,
        Jpeg = Jpg,
        PNG = Png,
        TIF = Tiff,
        DOC = Doc,
        DOCX = Docx,
        RTF = Rtf,
        TXT = Txt
    }
}
