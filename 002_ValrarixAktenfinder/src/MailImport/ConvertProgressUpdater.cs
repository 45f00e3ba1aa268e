/*
 * Tracks how far the conversion of emails for import has got, and reports it as a fraction to the
 * transfer dialog's main progress bar. Start counts the weighted conversion steps expected for a
 * list of emails and shows the first value. Each IncrementProgress call adds one finished step and
 * reports finished divided by total, and Stop resets both counters. The counters are static, so
 * all callers share them, and one lock guards them so that concurrent per-mail workers can
 * increment them; the dialog update runs outside the lock. Start must come before the increments,
 * because the total it sets is the divisor.
 */
using Valrarix.Aktenfinder.Enums;
using Valrarix.Aktenfinder.Models;
using static Valrarix.Aktenfinder.UI.ViewManager;
using Valrarix.Aktenfinder.Util;
using System.Collections.Generic;
using System.Net.Mime;
using System.Threading.Tasks;
using AttachmentFileType = Valrarix.DataTransfer.Enums.AttachmentFileType;

namespace Valrarix.Aktenfinder.MailImport
{
    public static class ConvertProgressUpdater
    {
        /// <summary>
        /// Both counters are doubles so that the division in GetProgressValue gives a fraction
        /// rather than an integer quotient.
        /// </summary>
        private static double _totalActions;
        private static double _finishedActions;

        /// <summary>
        /// Every read and write of the two counters goes through this lock.
        /// </summary>
        private static readonly object Lock = new object();

        public static async Task Start(List<Email> mails)
        {
            ResetValues();

            lock (Lock)
            {
                // The total is worked out inside the lock and stays the denominator for every
                // progress value until the next Start or Stop.
                _totalActions = GetNumberOfActions(mails);
                _finishedActions = 0;
            }

            await TransferDialogView.UpdateProgressBarMain("Konvertiere E-Mail-Dateien für Import...", GetProgressValue());
        }

        public static void Stop()
        {
            ResetValues();
        }

        public static async Task IncrementProgress()
        {
            lock (Lock)
            {
                _finishedActions += 1;
            }

            await TransferDialogView.UpdateProgressBarMain("Konvertiere E-Mail-Dateien für Import...", GetProgressValue());
        }

        private static double GetProgressValue()
        {
            lock (Lock)
            {
                // Example: 3 of 12 finished gives 0.25. When the total is 0, as after Stop or for
                // a list that yields no actions, double division gives NaN (0/0) instead of
                // throwing.
                return _finishedActions / _totalActions;
            }
        }

        private static void ResetValues()
        {
            lock (Lock)
            {
                _totalActions = 0d;
                _finishedActions = 0d;
            }
        }

        /// <summary>
        /// Adds up weights for each email: the email itself by transfer app when it is selected,
        /// each selected attachment by app, saved state and file type, one per dossier, and one
        /// extra for ScanMacs. Attachments count by their own selection flag, and dossiers and the
        /// ScanMacs extra are added whether or not the email is selected. Example: a selected
        /// ScanMacs email with one unsaved, selected PDF and one dossier gives 2+4+2+2+1+1 = 12.
        /// </summary>
        private static double GetNumberOfActions(List<Email> mails)
        {
            double total = 0;

            foreach (var mail in mails)
            {
                if (mail.ImportInformation.IsSelectedForImport)
                {
                    if (mail.ImportInformation.TransferApp == TransferApp.Fachanwendung)
                    {
                        // msg to byte array
                        // 2 conversions 
                        total += GetNumberOfConversions(FileConversion.MailMsgToByteArray);
                    }
                    else if (mail.ImportInformation.TransferApp == TransferApp.ScanMacs)
                    {
                        // msg to fax (4) and msg to byte array (2)
                        total += GetNumberOfConversions(FileConversion.MailMsgToByteArray);
                        total += GetNumberOfConversions(FileConversion.MailMsgToTifsByteArray);
                    }
                }
                
                foreach (var attachment in mail.GetAllAttachments(false))
                {
                    if (attachment.IsSelectedForImport)
                    {
                        if (mail.ImportInformation.TransferApp == TransferApp.Fachanwendung)
                        {
                            // An attachment that is already saved adds no weight for its
                            // original-file conversion.
                            if (!attachment.IsSaved())
                            {
                                // att original file to byte array
                                // 2 conversions
                                total += GetNumberOfConversions(FileConversion.AttachmentOriginalFileToByteArray);
                            }
                        }
                        else if (mail.ImportInformation.TransferApp == TransferApp.ScanMacs)
                        {
                            // Attachment origianl file to byte array
                            // 2 conversions
                            if (!attachment.IsSaved())
                            {
                                total += GetNumberOfConversions(FileConversion.AttachmentOriginalFileToByteArray);
                            }

                            // File types not listed here add nothing beyond the original-file
                            // weight.
                            switch (FileTypeMapper.ToEnum(attachment.FileType))
                            {
                                case AttachmentFileType.Pdf:
                                    // Pdf to Tiff (2)
                                    total += GetNumberOfConversions(FileConversion.AttachmentPdfToTifsByteArray);
                                    break;

                                case AttachmentFileType.Gif:
                                case AttachmentFileType.Jpeg:
                                case AttachmentFileType.Png:
                                case AttachmentFileType.Tiff:
                                    // Image to Tiff (2)
                                    total += GetNumberOfConversions(FileConversion.AttachmentImageToTifsByteArray);
                                    break;

                                case AttachmentFileType.Doc:
                                case AttachmentFileType.Docx:
                                case AttachmentFileType.Html:
                                case AttachmentFileType.MsOffice:
                                    // Text to Tiff (3)
                                    total += GetNumberOfConversions(FileConversion.AttachmentTextToTifsByteArray);
                                    break;
                            }
                        }
                    }
                }

                // One step is counted for each dossier the email is assigned to.
                total += mail.ImportInformation.Dossiers.Count;

                if (mail.ImportInformation.TransferApp == TransferApp.ScanMacs)
                {
                    total++;
                }
            }

            return total;
        }

        /// <summary>
        /// Maps each conversion kind to the number of progress steps it stands for. Any kind not
        /// listed counts as 0, so it never changes the total.
        /// </summary>
        private static double GetNumberOfConversions(FileConversion conversion)
        {
            switch (conversion)
            {
                case FileConversion.MailMsgToByteArray:
                    return 2;
                case FileConversion.MailMsgToTifsByteArray:
                    return 4;
                case FileConversion.AttachmentOriginalFileToByteArray:
                    return 2;
                case FileConversion.AttachmentPdfToTifsByteArray:
                    return 2;
                case FileConversion.AttachmentImageToTifsByteArray:
                    return 2;
                case FileConversion.AttachmentTextToTifsByteArray:
                    return 3;
                default:
                    return 0;
            }
        }
    }
}
