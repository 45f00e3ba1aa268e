/*
 * Conversions of mails or attachments (PDF, image, text, original) into bytes or TIFF bytes.
 */
namespace Valrarix.Aktenfinder.Enums {
    public enum FileConversion
    {
        MailMsgToByteArray,
        MailMsgToTifsByteArray,
        AttachmentPdfToTifsByteArray,
        AttachmentImageToTifsByteArray,
        AttachmentTextToTifsByteArray,
        AttachmentOriginalFileToByteArray
    }
}
